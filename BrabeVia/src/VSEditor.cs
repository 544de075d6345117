using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

namespace BrabeVia
{
    /// <summary>
    /// The start of the editor and the hub every view reaches. It owns the edited project and
    /// track, the view scales and the coordinate conversions, the selections, the track rows and
    /// the tempo and time-signature markers.
    /// Positions ("pos") are project ticks, 1920 to a whole note. Piano x and track x are in the
    /// scrolled contents' own space (x = 0 at pos 0).
    /// </summary>
    public class VSEditor : MonoBehaviour, IScrollHandler
    {
        /// <summary>
        /// What the mouse wheel does; Setting maps each modifier (None/Ctrl/Shift/Alt) to one.
        /// </summary>
        public enum ScrollType
        {
            Scale,
            Horizontalmove,
            VerticalMove,
            Quantification
        }

        #region 编辑对象
        public static Project EditProject;
        public static NoteTrack EditTrack;
        /// <summary>
        /// The track panel the singer colour panel edits (set by TrackPanel on C + click).
        /// </summary>
        public static TrackPanel EditTrackPanel;
        /// <summary>
        /// Editor length in pos. Every note track's curves hold Duration + 1 entries and its pitch
        /// and frequency Pos2Index(Duration) + 1 samples; AddDuration grows all of them.
        /// </summary>
        public int Duration = 61440;
        public float lastSaveprojectTime;
        public List<NoteTrack> NoteTracks = new List<NoteTrack>();
        public List<Singer> Singers = new List<Singer>();
        public Note InputLyricNote;
        /// <summary>
        /// Play cursor and the start and end of the play range, in pos.
        /// </summary>
        public float CursorPos;
        public float StartPos;
        public float EndPos;
        #endregion

        #region 选择
        public List<Note> SelectedNotes = new List<Note>();
        public List<Track> SelectedTracks = new List<Track>();
        public List<Sequence> SelectedSequences = new List<Sequence>();
        /// <summary>
        /// The track the open track context menu acts on.
        /// </summary>
        public Track MenuTrack;
        #endregion

        #region 设置
        public static bool ScaleByUser;
        public short BitPerSample = 16;
        /// <summary>
        /// Track rows read every AudioViewStep-th sample of a clip for their min-max columns.
        /// </summary>
        public int AudioViewStep = 8;
        public string SettingPath => Path.Combine(Application.persistentDataPath, "Setting.ini");
        /// <summary>
        /// Folder of the colour themes, one "name.ini" each.
        /// </summary>
        public string ColorSettingPath => Path.Combine(Application.persistentDataPath, "ColorSetting");
        public List<string> ColorSettings = new List<string>();
        public List<string> UserSingerPaths = new List<string>();
        /// <summary>
        /// The singer folder that ships with the program; it is the singer path while the
        /// settings name none (the first run).
        /// </summary>
        public string DefaultSingerPath;
        public string recordDevice;
        /// <summary>
        /// Defaults are those Setting falls back to for a value it cannot parse.
        /// </summary>
        public Dictionary<string, ScrollType> ScrollMatch = new Dictionary<string, ScrollType>
        {
            { "None", ScrollType.Scale },
            { "Ctrl", ScrollType.Horizontalmove },
            { "Shift", ScrollType.VerticalMove },
            { "Alt", ScrollType.Quantification }
        };
        #endregion

        #region 视图
        /// <summary>
        /// Piano-roll canvas units per pos; 1 or more means every pos gets its own pixel.
        /// </summary>
        public float PianoScaleX = 0.1f;
        /// <summary>
        /// Height of one key row; row k spans [k, k + 1) * PianoKeyHeight.
        /// </summary>
        public float PianoKeyHeight = 20;
        /// <summary>
        /// Track-window canvas units per pos.
        /// </summary>
        public float TrackScaleX = 0.025f;
        /// <summary>
        /// Grid divisions per whole note in the piano roll and in the track window.
        /// </summary>
        public int PianoQuantificationLevel = 16;
        public int TrackQuantificationLevel = 4;
        /// <summary>
        /// The grid levels offered (divisions of a whole note). They are powers of two, so every
        /// level and every bar divide of a time signature are multiples of one another, as the
        /// grids need.
        /// </summary>
        public int[] QuantificationLevels = { 1, 2, 4, 8, 16, 32, 64 };
        /// <summary>
        /// Zoom factor of one wheel step, canvas units one wheel step scrolls, and the largest
        /// zooms (the smallest is the one that fits Duration into the view).
        /// </summary>
        public float ZoomRate = 1.25f;
        public float ScrollStep = 100;
        public float MaxPianoScaleX = 4;
        public float MaxTrackScaleX = 1;
        #endregion

        #region 界面
        public CanvasScaler CanvasScaler;
        public ColorPicker ColorPicker;
        public Scale Scale;
        public Function Function;
        public Text Message;
        public Image Image;

        public PianoWindow PianoWindow;
        public PianoWindowRender PianoWindowRender;
        public NoteTrackWaveRender NoteTrackWaveRender;
        public RecordWaveRender RecordWaveRender;
        /// <summary>
        /// The scrolled piano content (the object of PianoWindowRender).
        /// </summary>
        public RectTransform PianoInterface;
        /// <summary>
        /// Parent of the bar numbers of the piano time axis; scrolls in x with PianoInterface.
        /// </summary>
        public RectTransform PianoTimeAxisInterface;
        public RectTransform PianoCursor;
        public RectTransform PianoStart;
        public RectTransform PianoEnd;
        public InputField LyricInput;
        public GameObject NewNotePreview;

        public TrackWindowRender TrackWindowRender;
        public TrackAxisRender TrackAxisRender;
        /// <summary>
        /// The track viewport and the scrolled track content (the object of TrackWindowRender).
        /// </summary>
        public RectTransform TrackWindow;
        public RectTransform TrackInterface;
        /// <summary>
        /// Parent of the track panels; scrolls in y with TrackInterface.
        /// </summary>
        public RectTransform TrackPanelContent;
        public RectTransform TrackCursor;
        public RectTransform TrackStart;
        public RectTransform TrackEnd;
        /// <summary>
        /// Parents of the BPM and BEAT markers; they scroll in x with TrackInterface.
        /// </summary>
        public Transform Tempo;
        public Transform Beat;
        public InputField TempoInput;
        public InputField BeatInput;

        public GameObject NoteTrackMenu;
        public GameObject AudioTrackMenu;
        public GameObject SequenceMenu;
        public GameObject TrackColor;
        public GameObject SingerColor;
        public Dropdown TrackChoose;
        public Dropdown ColorChoose;
        public Dropdown InputDevices;
        public Dropdown PianoQuantification;
        public Dropdown TrackQuantification;

        public GameObject P_Note;
        public GameObject P_BarIndex;
        public GameObject P_TrackPanel;
        public GameObject P_TrackBox;
        public GameObject P_BPM;
        public GameObject P_BEAT;
        public Sprite MonoTrackHead;
        public Sprite StereoTrackHead;
        public ProgressWindow ProgressWindow;
        #endregion

        private BPM EditBPM;
        private BEAT EditBEAT;

        private void Awake()
        {
            // Nothing else assigns these shared references.
            Project.VSEditor = this;
            Track.VSEditor = this;
            HandleManager.Handle.VSEditor = this;
            Setting.VSEditor = this;
            ColorSetting.VSEditor = this;
            NoteSelf.VSEditor = this;
            TrackBox.VSEditor = this;
            BPM.VSEditor = this;
            BEAT.VSEditor = this;
            Sample.PianoWindow = PianoWindow;
            // The project and the bar number pools are static; those of an earlier scene are gone.
            EditProject = null;
            EditTrack = null;
            EditTrackPanel = null;
            PianoWindowRender.BarIndex.Clear();
            PianoWindowRender.BarText.Clear();
            TrackWindowRender.BarText.Clear();
        }

        /// <summary>
        /// Start-up: colour themes, settings (written on the first run), singers, the default
        /// project, the chosen theme, and the .vspx association.
        /// </summary>
        private void Start()
        {
            LoadColorSettings();
            if (File.Exists(SettingPath))
            {
                Setting.SetSetting();
            }
            if (UserSingerPaths.Count == 0)
            {
                UserSingerPaths.Add(DefaultSingerPath);
            }
            if (!File.Exists(SettingPath))
            {
                Setting.SaveSetting();
            }
            LoadSingers();
            SetQuantificationOptions(PianoQuantification, PianoQuantificationLevel);
            SetQuantificationOptions(TrackQuantification, TrackQuantificationLevel);
            NewProject();
            // The settings chose the theme before there was a project to show it on.
            ColorSetting.SetColor(ColorSettings[ColorChoose.value]);
            BrabeVia.Registry.Registry.Registed("vspx", Environment.GetCommandLineArgs()[0], "BrabeVia工程");
        }

        private void Update()
        {
            if (Ctrl && Input.GetKeyDown(KeyCode.Z))
            {
                HandleManager.Undo();
            }
            else if (Ctrl && Input.GetKeyDown(KeyCode.Y))
            {
                HandleManager.Redo();
            }
            // A space typed into a lyric or a symbol is text, as in PianoWindow's keys.
            if (Input.GetKeyDown(KeyCode.Space) && !LyricInput.isFocused && !PianoWindow.SymbolInput.isFocused)
            {
                PlayOrStop();
            }
            if (IsPlay)
            {
                DrawPlayCursor();
            }
        }

        /// <summary>
        /// Saves the settings and ends the render threads. Deleted tracks keep their (hidden)
        /// panels for History, so every note track ever shown is reached through the panels.
        /// </summary>
        private void OnApplicationQuit()
        {
            Setting.SaveSetting();
            foreach (Transform t in TrackPanelContent)
            {
                if (t.GetComponent<TrackPanel>().Track is NoteTrack)
                {
                    ((NoteTrack)t.GetComponent<TrackPanel>().Track).End();
                }
            }
        }

        /// <summary>
        /// A new project at 120 bpm in 4/4 with one note track of the first singer.
        /// </summary>
        private void NewProject()
        {
            EditProject = new Project(new BrabeVia.Tempo(0, 120), new BrabeVia.Beat(0, 4, 4), 44100);
            InstantiateBPM(EditProject.Tempos[0]);
            InstantiateBEAT(EditProject.Beats[0]);
            NoteTrack track = new NoteTrack(NewTrackName(), EditProject, Singers[0], NoteTrack.DefaultPor);
            InstantiateTrack(track);
            track.Start();
            ChangeEditTrack(track);
            ClampPiano();
            ClampTrack();
            TrackWindowRender.Draw();
            TrackAxisRender.Draw();
        }

        private string NewTrackName()
        {
            return "Track" + (EditProject.Tracks.Count + 1);
        }

        #region 颜色方案
        /// <summary>
        /// Lists the themes (one "name.ini" each) in ColorChoose. With none yet, the colours the
        /// editor starts with are saved as the theme "Default".
        /// </summary>
        private void LoadColorSettings()
        {
            Directory.CreateDirectory(ColorSettingPath);
            if (Directory.GetFiles(ColorSettingPath, "*.ini").Length == 0)
            {
                ColorSetting.SaveColor("Default");
            }
            ColorSettings.Clear();
            foreach (string file in Directory.GetFiles(ColorSettingPath, "*.ini"))
            {
                ColorSettings.Add(Path.GetFileNameWithoutExtension(file));
            }
            ColorSettings.Sort(StringComparer.Ordinal);
            ColorChoose.options = ColorSettings.Select(name => new Dropdown.OptionData(name)).ToList();
        }

        /// <summary>
        /// ColorChoose's change: applies the chosen theme. While the settings load there is no
        /// project yet; Start applies the theme once there is.
        /// </summary>
        public void ChangeColorSetting(int index)
        {
            if (EditProject == null)
            {
                return;
            }
            ColorSetting.SetColor(ColorSettings[index]);
        }

        /// <summary>
        /// Saves the current colours into the chosen theme.
        /// </summary>
        public void SaveColorSetting()
        {
            ColorSetting.SaveColor(ColorSettings[ColorChoose.value]);
        }

        /// <summary>
        /// Saves the current colours as a theme of this name (a new one is added to the list) and
        /// chooses it.
        /// </summary>
        public void SaveColorSettingAs(string name)
        {
            if (name == "")
            {
                return;
            }
            ColorSetting.SaveColor(name);
            if (!ColorSettings.Contains(name))
            {
                ColorSettings.Add(name);
                ColorChoose.options.Add(new Dropdown.OptionData(name));
            }
            ColorChoose.value = ColorSettings.IndexOf(name);
        }

        /// <summary>
        /// The singer colour panel (opened by C + click on a track panel): the colour and the
        /// selected colour of that panel's track, which for a note track are its singer's.
        /// </summary>
        public void ShowSingerColor()
        {
            ColorPicker.Show(EditTrackPanel.Track.Color, EditTrackPanel.Track.OnColorChange);
        }
        public void ShowSingerSelectedColor()
        {
            ColorPicker.Show(EditTrackPanel.Track.SelectedColor, EditTrackPanel.Track.OnSelectedColorChange);
        }
        #endregion

        #region 键盘
        public static bool Alt => Input.GetKey(KeyCode.LeftAlt) || Input.GetKey(KeyCode.RightAlt);
        public static bool Ctrl => Input.GetKey(KeyCode.LeftControl) || Input.GetKey(KeyCode.RightControl);
        public static bool Shift => Input.GetKey(KeyCode.LeftShift) || Input.GetKey(KeyCode.RightShift);
        #endregion

        #region 坐标
        public float Pos2PianoX(float pos)
        {
            return pos * PianoScaleX;
        }
        public float PianoX2Pos(float x)
        {
            return x / PianoScaleX;
        }
        /// <summary>
        /// Content y of a pitch in semitones: the middle of its key row, so a whole pitch sits in
        /// the middle of its note.
        /// </summary>
        public float Pitch2PianoY(float pitch)
        {
            return (pitch + 0.5f) * PianoKeyHeight;
        }
        public float Pos2TrackX(float pos)
        {
            return pos * TrackScaleX;
        }
        public double TrackX2Pos(float x)
        {
            return (double)x / TrackScaleX;
        }
        /// <summary>
        /// Screen x of the mouse to a pos of the track window. The content's pivot is its left
        /// edge, so its screen x is pos 0.
        /// </summary>
        public float TrackMouseX2Pos(float mouseX)
        {
            return (float)TrackX2Pos((mouseX - TrackInterface.position.x) / CanvasScaler.scaleFactor);
        }
        /// <summary>
        /// Snaps down to the track grid (1920 / TrackQuantificationLevel pos).
        /// </summary>
        public float Pos2TrackQuantificationPos(float pos)
        {
            return (float)Pos2QuantificationPos(pos, TrackQuantificationLevel);
        }
        /// <summary>
        /// Snaps down to the grid of 1920 / level pos, counted from the start of the time
        /// signature the pos lies in.
        /// </summary>
        public double Pos2QuantificationPos(float pos, int level)
        {
            int i = EditProject.Beats.Count - 1;
            for (; i > 0; i--)
            {
                if (pos >= EditProject.Beats[i].Pos)
                {
                    break;
                }
            }
            double step = 1920d / level;
            return EditProject.Beats[i].Pos + Math.Floor((pos - EditProject.Beats[i].Pos) / step) * step;
        }
        /// <summary>
        /// Whether a screen point lies inside rect. Screen pixels are canvas units times the scale
        /// factor, and rect is measured from the pivot, which sits at rect.position.
        /// </summary>
        public bool IsIn(Vector3 screenPoint, RectTransform rect)
        {
            Vector2 local = (screenPoint - rect.position) / CanvasScaler.scaleFactor;
            Rect r = rect.rect;
            return local.x >= r.xMin && local.x <= r.xMax && local.y >= r.yMin && local.y <= r.yMax;
        }
        #endregion

        #region 滚动与缩放
        /// <summary>
        /// The mouse wheel over the piano window (with its time axis and lanes) or over the track
        /// window and its ruler. The modifier held (Ctrl, Shift, Alt, in that order, or none)
        /// picks the action from ScrollMatch.
        /// </summary>
        public void OnScroll(PointerEventData eventData)
        {
            string key = Ctrl ? "Ctrl" : Shift ? "Shift" : Alt ? "Alt" : "None";
            float delta = eventData.scrollDelta.y;
            if (IsIn(eventData.position, PianoWindow.GetComponent<RectTransform>()))
            {
                PianoScroll(ScrollMatch[key], delta, eventData.position);
            }
            else if (IsIn(eventData.position, TrackWindow) || IsIn(eventData.position, TrackAxisRender.View))
            {
                TrackScroll(ScrollMatch[key], delta, eventData.position);
            }
        }

        /// <summary>
        /// Wheel up zooms in (keeping the pos under the mouse in place), scrolls to earlier pos,
        /// scrolls up to higher keys, or makes the grid finer.
        /// </summary>
        public void PianoScroll(ScrollType type, float delta, Vector2 mouse)
        {
            Vector2 position = PianoInterface.anchoredPosition;
            switch (type)
            {
                case ScrollType.Scale:
                    RectTransform view = PianoWindowRender.View;
                    float x = (mouse.x - view.position.x) / CanvasScaler.scaleFactor - view.rect.xMin;
                    float pos = PianoX2Pos(x - position.x);
                    PianoScaleX = Mathf.Clamp(PianoScaleX * Mathf.Pow(ZoomRate, delta), view.rect.width / Duration, MaxPianoScaleX);
                    position.x = x - Pos2PianoX(pos);
                    break;
                case ScrollType.Horizontalmove:
                    position.x += delta * ScrollStep;
                    break;
                case ScrollType.VerticalMove:
                    position.y -= delta * ScrollStep;
                    break;
                case ScrollType.Quantification:
                    PianoQuantification.value += delta > 0 ? 1 : -1;
                    return;
            }
            PianoInterface.anchoredPosition = position;
            CorrectInterface();
            ClampPiano();
            PianoWindowRender.Draw();
        }

        /// <summary>
        /// The same for the track window: zoom, scroll in time, scroll through the tracks, grid.
        /// </summary>
        public void TrackScroll(ScrollType type, float delta, Vector2 mouse)
        {
            Vector2 position = TrackInterface.anchoredPosition;
            switch (type)
            {
                case ScrollType.Scale:
                    float x = (mouse.x - TrackWindow.position.x) / CanvasScaler.scaleFactor - TrackWindow.rect.xMin;
                    float pos = (float)TrackX2Pos(x - position.x);
                    TrackScaleX = Mathf.Clamp(TrackScaleX * Mathf.Pow(ZoomRate, delta), TrackWindow.rect.width / Duration, MaxTrackScaleX);
                    position.x = x - Pos2TrackX(pos);
                    break;
                case ScrollType.Horizontalmove:
                    position.x += delta * ScrollStep;
                    break;
                case ScrollType.VerticalMove:
                    position.y -= delta * ScrollStep;
                    break;
                case ScrollType.Quantification:
                    TrackQuantification.value += delta > 0 ? 1 : -1;
                    return;
            }
            TrackInterface.anchoredPosition = position;
            CorrectInterface();
            ClampTrack();
            DrawTempoAndBeat();
            TrackWindowRender.Draw();
            TrackAxisRender.Draw();
        }

        /// <summary>
        /// Keeps the piano content over the whole view (x from the end of Duration back to 0, y
        /// from the top key row down to key 0); the time axis follows in x.
        /// </summary>
        private void ClampPiano()
        {
            Rect view = PianoWindowRender.View.rect;
            Vector2 position = PianoInterface.anchoredPosition;
            position.x = Mathf.Clamp(position.x, Mathf.Min(view.width - PianoInterface.sizeDelta.x, 0), 0);
            position.y = Mathf.Clamp(position.y, Mathf.Min(view.height - PianoInterface.sizeDelta.y, 0), 0);
            PianoInterface.anchoredPosition = position;
            PianoTimeAxisInterface.anchoredPosition = new Vector2(position.x, PianoTimeAxisInterface.anchoredPosition.y);
        }

        /// <summary>
        /// The same for the track content (y counts down through the rows from 0); the ruler
        /// follows in x and the track panels in y.
        /// </summary>
        private void ClampTrack()
        {
            Vector2 position = TrackInterface.anchoredPosition;
            position.x = Mathf.Clamp(position.x, Mathf.Min(TrackWindow.rect.width - TrackInterface.sizeDelta.x, 0), 0);
            position.y = Mathf.Clamp(position.y, 0, Mathf.Max(TrackInterface.sizeDelta.y - TrackWindow.rect.height, 0));
            TrackInterface.anchoredPosition = position;
            TrackAxisRender.Self.anchoredPosition = new Vector2(position.x, TrackAxisRender.Self.anchoredPosition.y);
            TrackPanelContent.anchoredPosition = new Vector2(TrackPanelContent.anchoredPosition.x, position.y);
        }

        /// <summary>
        /// Fills a grid dropdown with the levels ("1/16") and shows the current one.
        /// </summary>
        private void SetQuantificationOptions(Dropdown dropdown, int level)
        {
            dropdown.options = QuantificationLevels.Select(l => new Dropdown.OptionData("1/" + l)).ToList();
            dropdown.SetValueWithoutNotify(Array.IndexOf(QuantificationLevels, level));
        }

        /// <summary>
        /// The grid dropdowns' changes.
        /// </summary>
        public void OnPianoQuantificationChange(int index)
        {
            PianoQuantificationLevel = QuantificationLevels[index];
            PianoWindowRender.Draw();
        }

        public void OnTrackQuantificationChange(int index)
        {
            TrackQuantificationLevel = QuantificationLevels[index];
            TrackAxisRender.Draw();
        }
        #endregion

        #region 长度
        /// <summary>
        /// Lengthens the editor by duration pos. Rendering is paused meanwhile, since the render
        /// threads read the lists that grow.
        /// </summary>
        public void AddDuration(int duration)
        {
            foreach (NoteTrack track in NoteTracks)
            {
                track.Pause();
            }
            Duration += duration;
            CorrectLength();
            foreach (NoteTrack track in NoteTracks)
            {
                track.Runable--;
            }
            CorrectInterface();
        }

        /// <summary>
        /// Pads every note track to Duration the way the NoteTrack constructor fills it. The sample
        /// lists depend on the tempo map, so this also follows tempo changes.
        /// </summary>
        private void CorrectLength()
        {
            foreach (NoteTrack track in NoteTracks)
            {
                int total = track.project.Pos2Index(Duration);
                while (track.pitch.Count <= total)
                {
                    track.pitch.Add(0);
                    track.frequency.Add(0);
                }
                track.PadCurves(Duration + 1);
            }
        }

        /// <summary>
        /// Sizes the scrolled contents and the track rows (all anchored at a corner, so sizeDelta
        /// is the size): the piano roll covers Duration and the 128 key rows, the track window
        /// Duration and 80 units per track, and each row (the track rows and the tempo and time
        /// signature rows of the ruler) spans the whole length so it takes the clicks along it.
        /// </summary>
        private void CorrectInterface()
        {
            float width = Pos2TrackX(Duration);
            PianoInterface.sizeDelta = new Vector2(Pos2PianoX(Duration), 128 * PianoKeyHeight);
            TrackInterface.sizeDelta = new Vector2(width, 80 * EditProject.Tracks.Count);
            TrackPanelContent.sizeDelta = new Vector2(TrackPanelContent.sizeDelta.x, 80 * EditProject.Tracks.Count);
            foreach (Track track in EditProject.Tracks)
            {
                track.TrackBox.GetComponent<RectTransform>().sizeDelta = new Vector2(width, 80);
            }
            Tempo.GetComponent<RectTransform>().sizeDelta = new Vector2(width, Tempo.GetComponent<RectTransform>().sizeDelta.y);
            Beat.GetComponent<RectTransform>().sizeDelta = new Vector2(width, Beat.GetComponent<RectTransform>().sizeDelta.y);
        }
        #endregion

        #region 音轨
        /// <summary>
        /// Creates the panel and the row of a track and registers the track with its project and,
        /// for a note track, with NoteTracks and the track dropdown (as History's NewTrackHandle
        /// does when it restores one). Rows are placed in the order of Project.Tracks.
        /// </summary>
        public void InstantiateTrack(Track track)
        {
            TrackPanel panel = Instantiate(P_TrackPanel, TrackPanelContent).GetComponent<TrackPanel>();
            TrackBox box = Instantiate(P_TrackBox, TrackInterface).GetComponent<TrackBox>();
            panel.Track = track;
            box.Track = track;
            box.Back = TrackWindowRender.Line;
            track.TrackPanel = panel;
            track.TrackBox = box;

            panel.TrackName.text = track.Name;
            panel.Back.color = track.Color;
            panel.Head.sprite = track.Head;
            panel.GainFill.color = track.SelectedColor;
            panel.GainText.text = track.Gain.ToString();
            panel.PanText.text = track.Pan.ToString();

            track.project.Tracks.Add(track);
            if (track is NoteTrack)
            {
                NoteTracks.Add((NoteTrack)track);
                TrackChoose.options.Add(new Dropdown.OptionData(track.Name));
                TrackChoose.RefreshShownValue();
            }
            LayoutTracks();
        }

        /// <summary>
        /// Hides a track's panel and row and takes it out of the project; the objects are kept so
        /// History can bring the track back. A note track is paused (Runable + 1), which History
        /// balances with Runable-- when it restores the track.
        /// </summary>
        public void DeleteTrack(Track track)
        {
            track.TrackPanel.gameObject.SetActive(false);
            track.TrackBox.gameObject.SetActive(false);
            track.project.Tracks.Remove(track);
            SelectedTracks.Remove(track);
            if (track is NoteTrack)
            {
                NoteTrack noteTrack = (NoteTrack)track;
                // NoteTracks and the dropdown options are added together, so they share indices.
                int index = NoteTracks.IndexOf(noteTrack);
                NoteTracks.RemoveAt(index);
                TrackChoose.options.RemoveAt(index);
                noteTrack.Pause();
                // The piano roll moves to another note track; with none left it keeps showing the
                // deleted one.
                if (EditTrack == noteTrack && NoteTracks.Count > 0)
                {
                    ChangeEditTrack(NoteTracks[0]);
                }
                // The edited track's option may have moved down.
                TrackChoose.value = NoteTracks.IndexOf(EditTrack);
                TrackChoose.RefreshShownValue();
            }
            LayoutTracks();
            TrackWindowRender.Draw();
        }

        /// <summary>
        /// Places track i's panel and row at y = -80 * (i + 1) from the top of their contents.
        /// </summary>
        public void LayoutTracks()
        {
            for (int i = 0; i < EditProject.Tracks.Count; i++)
            {
                Vector2 position = new Vector2(0, -80 * (i + 1));
                EditProject.Tracks[i].TrackPanel.GetComponent<RectTransform>().anchoredPosition = position;
                EditProject.Tracks[i].TrackBox.GetComponent<RectTransform>().anchoredPosition = position;
            }
            CorrectInterface();
        }

        /// <summary>
        /// Shows another note track in the piano roll. The note selection belongs to the old track
        /// and is dropped.
        /// </summary>
        public void ChangeEditTrack(NoteTrack track)
        {
            // Already shown: nothing changes, which also ends the round trip through the track
            // dropdown, whose value is set below.
            if (EditTrack == track)
            {
                return;
            }
            PianoWindow.DeselectAllNotes();
            EditTrack = track;
            TrackChoose.value = NoteTracks.IndexOf(track);
            NewNotePreview.transform.Find("Back").GetComponent<Image>().color = track.Color;
            PianoWindowRender.Draw();
            NoteTrackWaveRender.Draw();
        }

        /// <summary>
        /// Reads the singers of UserSingerPaths, one folder each. A folder that cannot be read is
        /// reported and skipped; with none read, the shipped singer (DefaultSingerPath) is used.
        /// </summary>
        public void LoadSingers()
        {
            Singers.Clear();
            foreach (string path in UserSingerPaths)
            {
                try
                {
                    Singers.Add(new Singer(path));
                }
                catch (Exception e)
                {
                    ShowMessage("无法读取歌手：" + path + "（" + e.Message + "）");
                }
            }
            if (Singers.Count == 0)
            {
                Singers.Add(new Singer(DefaultSingerPath));
            }
        }

        /// <summary>
        /// The loaded singer with this name (its folder name), or null.
        /// </summary>
        public Singer GetSinger(string name)
        {
            return Singers.Find(singer => singer.Name == name);
        }

        /// <summary>
        /// File menu: open a project file (Project.Open replaces the project) and rebuild the
        /// tempo and time-signature markers; save, save as, export .svp.
        /// </summary>
        public void OpenProject()
        {
            if (Project.Open() == null)
            {
                return;
            }
            foreach (Transform t in Tempo)
            {
                Destroy(t.gameObject);
            }
            foreach (Transform t in Beat)
            {
                Destroy(t.gameObject);
            }
            foreach (BrabeVia.Tempo tempo in EditProject.Tempos)
            {
                InstantiateBPM(tempo);
            }
            foreach (BrabeVia.Beat beat in EditProject.Beats)
            {
                InstantiateBEAT(beat);
            }
            ClampPiano();
            ClampTrack();
        }

        public void SaveProject()
        {
            EditProject.Save();
        }

        public void SaveProjectAs()
        {
            EditProject.SaveAs();
        }

        public void ExportSVP()
        {
            EditProject.ExportSVP();
        }

        /// <summary>
        /// Menu: a new note track of the first singer, a new mono or stereo audio track, each
        /// undoable.
        /// </summary>
        public void NewNoteTrack()
        {
            NoteTrack track = new NoteTrack(NewTrackName(), EditProject, Singers[0], NoteTrack.DefaultPor);
            InstantiateTrack(track);
            track.Start();
            new NewTrackHandle(track);
            TrackWindowRender.Draw();
        }

        public void NewMonoTrack()
        {
            MonoTrack track = new MonoTrack(NewTrackName(), EditProject);
            InstantiateTrack(track);
            new NewTrackHandle(track);
            TrackWindowRender.Draw();
        }

        public void NewStereoTrack()
        {
            StereoTrack track = new StereoTrack(NewTrackName(), EditProject);
            InstantiateTrack(track);
            new NewTrackHandle(track);
            TrackWindowRender.Draw();
        }

        /// <summary>
        /// Menu: deletes the selected tracks, each undoable. A track can be in the selection more
        /// than once (Ctrl + click adds it again), so each is taken once.
        /// </summary>
        public void DeleteSelectedTracks()
        {
            foreach (Track track in SelectedTracks.Distinct().ToList())
            {
                DeleteTrack(track);
                new DeleteTrackHandle(track);
            }
        }

        /// <summary>
        /// Track context menu: deletes the track it was opened on.
        /// </summary>
        public void DeleteMenuTrack()
        {
            DeleteTrack(MenuTrack);
            new DeleteTrackHandle(MenuTrack);
        }

        public void Undo()
        {
            HandleManager.Undo();
        }

        public void Redo()
        {
            HandleManager.Redo();
        }

        /// <summary>
        /// TrackChoose's change: shows that note track in the piano roll.
        /// </summary>
        public void OnTrackChoose(int index)
        {
            ChangeEditTrack(NoteTracks[index]);
        }

        public void DeselectAllTrack()
        {
            foreach (Track track in SelectedTracks)
            {
                track.IsSelected = false;
                track.TrackBox.Draw();
            }
            SelectedTracks.Clear();
        }

        public void DeselectAllSequence()
        {
            foreach (Sequence sequence in SelectedSequences)
            {
                sequence.isSelected = false;
            }
            SelectedSequences.Clear();
            TrackWindowRender.OnAllTrackBoxDraw();
        }

        public void ShowNoteTrackMenu(Track track)
        {
            MenuTrack = track;
            ShowMenu(NoteTrackMenu);
        }

        public void ShowAudioTrackMenu(Track track)
        {
            MenuTrack = track;
            ShowMenu(AudioTrackMenu);
        }

        public void ShowSequenceMenu()
        {
            ShowMenu(SequenceMenu);
        }

        /// <summary>
        /// Opens a context menu at the mouse.
        /// </summary>
        private void ShowMenu(GameObject menu)
        {
            menu.transform.position = Input.mousePosition;
            menu.SetActive(true);
        }
        #endregion

        #region 速度与节拍
        /// <summary>
        /// A tempo marker under Tempo, in the ruler's colours.
        /// </summary>
        private BPM InstantiateBPM(BrabeVia.Tempo tempo)
        {
            BPM bpm = Instantiate(P_BPM, Tempo).GetComponent<BPM>();
            bpm.Tempo = tempo;
            bpm.SetBPM();
            bpm.GetComponent<Image>().color = TrackAxisRender.TBBack;
            bpm.transform.Find("Text").GetComponent<Text>().color = TrackAxisRender.TBText;
            SetX(bpm.GetComponent<RectTransform>(), Pos2TrackX(tempo.pos));
            return bpm;
        }

        /// <summary>
        /// A time-signature marker under Beat, in the ruler's colours.
        /// </summary>
        private BEAT InstantiateBEAT(BrabeVia.Beat beat)
        {
            BEAT marker = Instantiate(P_BEAT, Beat).GetComponent<BEAT>();
            marker.Beat = beat;
            marker.SetBEAT();
            marker.GetComponent<Image>().color = TrackAxisRender.TBBack;
            marker.transform.Find("Text").GetComponent<Text>().color = TrackAxisRender.TBText;
            SetX(marker.GetComponent<RectTransform>(), Pos2TrackX(beat.Pos));
            return marker;
        }

        /// <summary>
        /// Double click on the tempo row: a tempo change at the mouse, snapped to the track grid,
        /// going on at the tempo before it; the tempo input opens on it. Where there is one
        /// already, that one is edited.
        /// </summary>
        public void AddTempo()
        {
            int pos = (int)Pos2TrackQuantificationPos(TrackMouseX2Pos(Input.mousePosition.x));
            int index = EditProject.Tempos.FindIndex(t => t.pos >= pos);
            if (index == -1)
            {
                index = EditProject.Tempos.Count;
            }
            else if (EditProject.Tempos[index].pos == pos)
            {
                foreach (Transform t in Tempo)
                {
                    if (t.GetComponent<BPM>().Tempo == EditProject.Tempos[index])
                    {
                        EditTempo(t.GetComponent<BPM>());
                    }
                }
                return;
            }
            BrabeVia.Tempo tempo = new BrabeVia.Tempo(pos, EditProject.Tempos[index - 1].bpm);
            EditProject.Tempos.Insert(index, tempo);
            BPM bpm = InstantiateBPM(tempo);
            CorrectTempo();
            EditTempo(bpm);
        }

        /// <summary>
        /// Double click on the time-signature row: a time signature from the bar under the mouse,
        /// the same as the one before it; the input opens on it. Where there is one already, that
        /// one is edited.
        /// </summary>
        public void AddBeat()
        {
            int barIndex = EditProject.GetBarIndex(TrackMouseX2Pos(Input.mousePosition.x));
            int index = EditProject.Beats.FindIndex(b => b.barIndex >= barIndex);
            if (index == -1)
            {
                index = EditProject.Beats.Count;
            }
            else if (EditProject.Beats[index].barIndex == barIndex)
            {
                foreach (Transform t in Beat)
                {
                    if (t.GetComponent<BEAT>().Beat == EditProject.Beats[index])
                    {
                        EditBeat(t.GetComponent<BEAT>());
                    }
                }
                return;
            }
            BrabeVia.Beat before = EditProject.Beats[index - 1];
            BrabeVia.Beat beat = new BrabeVia.Beat(barIndex, before.beatPerBar, before.barDivide);
            EditProject.Beats.Insert(index, beat);
            EditProject.CorrectBeatIndex(index);
            BEAT marker = InstantiateBEAT(beat);
            CorrectBeat();
            EditBeat(marker);
        }

        /// <summary>
        /// Opens the tempo input over the marker; OnTempoInputEnd applies it.
        /// </summary>
        public void EditTempo(BPM bpm)
        {
            EditBPM = bpm;
            TempoInput.text = bpm.Tempo.bpm.ToString();
            TempoInput.transform.position = bpm.transform.position;
            TempoInput.gameObject.SetActive(true);
            TempoInput.ActivateInputField();
        }

        /// <summary>
        /// End of the tempo input. Text that is not a positive number leaves the tempo as it was.
        /// </summary>
        public void OnTempoInputEnd()
        {
            TempoInput.gameObject.SetActive(false);
            try
            {
                double bpm = Convert.ToDouble(TempoInput.text);
                if (bpm > 0)
                {
                    EditBPM.Tempo.bpm = bpm;
                    EditBPM.SetBPM();
                    CorrectTempo();
                }
            }
            catch
            {
            }
        }

        /// <summary>
        /// The first tempo starts the tempo map (Project.Pos2Index needs one at pos 0), so it stays.
        /// </summary>
        public void DeleteBPM(BPM bpm)
        {
            int index = EditProject.Tempos.IndexOf(bpm.Tempo);
            if (index == 0)
            {
                ShowMessage("不能删除第一个速度标记！");
                return;
            }
            EditProject.Tempos.RemoveAt(index);
            Destroy(bpm.gameObject);
            CorrectTempo();
        }

        /// <summary>
        /// Opens the time-signature input ("beats/divide") over the marker; OnBeatInputEnd applies
        /// it.
        /// </summary>
        public void EditBeat(BEAT beat)
        {
            EditBEAT = beat;
            BeatInput.text = beat.Beat.beatPerBar + "/" + beat.Beat.barDivide;
            BeatInput.transform.position = beat.transform.position;
            BeatInput.gameObject.SetActive(true);
            BeatInput.ActivateInputField();
        }

        /// <summary>
        /// End of the time-signature input, e.g. "3/4". Anything else leaves it as it was. The
        /// markers after the edited one keep their bar numbers and move with the new bar length.
        /// </summary>
        public void OnBeatInputEnd()
        {
            BeatInput.gameObject.SetActive(false);
            try
            {
                string[] parts = BeatInput.text.Split('/');
                int beatPerBar = Convert.ToInt32(parts[0].Trim());
                int barDivide = Convert.ToInt32(parts[1].Trim());
                if (beatPerBar > 0 && barDivide > 0)
                {
                    EditBEAT.Beat.beatPerBar = beatPerBar;
                    EditBEAT.Beat.barDivide = barDivide;
                    EditBEAT.SetBEAT();
                    EditProject.CorrectBeatIndex(EditProject.Beats.IndexOf(EditBEAT.Beat) + 1);
                    CorrectBeat();
                }
            }
            catch
            {
            }
        }

        /// <summary>
        /// The first time signature starts the bar count, so it stays.
        /// </summary>
        public void DeleteBeat(BEAT beat)
        {
            int index = EditProject.Beats.IndexOf(beat.Beat);
            if (index == 0)
            {
                ShowMessage("不能删除第一个节拍标记！");
                return;
            }
            EditProject.Beats.RemoveAt(index);
            Destroy(beat.gameObject);
            EditProject.CorrectBeatIndex(index);
            CorrectBeat();
        }

        /// <summary>
        /// After a tempo change the sample index of every pos moves: the project re-indexes, the
        /// note tracks get sample lists for the new length, and the views are redrawn.
        /// </summary>
        private void CorrectTempo()
        {
            foreach (NoteTrack track in NoteTracks)
            {
                track.Pause();
            }
            EditProject.CorrectBPMIndex();
            CorrectLength();
            foreach (NoteTrack track in NoteTracks)
            {
                track.Runable--;
            }
            TrackWindowRender.Draw();
            PianoWindowRender.Draw();
            NoteTrackWaveRender.Draw();
        }

        /// <summary>
        /// After a time-signature change the markers move to their Beat.Pos and the grids are
        /// redrawn.
        /// </summary>
        private void CorrectBeat()
        {
            DrawTempoAndBeat();
            TrackWindowRender.Draw();
            TrackAxisRender.Draw();
            PianoWindowRender.Draw();
        }

        /// <summary>
        /// Puts every BPM and BEAT marker at the track x of its tempo or time signature.
        /// </summary>
        private void DrawTempoAndBeat()
        {
            foreach (Transform t in Tempo)
            {
                RectTransform rect = t.GetComponent<RectTransform>();
                rect.anchoredPosition = new Vector2(Pos2TrackX(t.GetComponent<BPM>().Tempo.pos), rect.anchoredPosition.y);
            }
            foreach (Transform t in Beat)
            {
                RectTransform rect = t.GetComponent<RectTransform>();
                rect.anchoredPosition = new Vector2(Pos2TrackX(t.GetComponent<BEAT>().Beat.Pos), rect.anchoredPosition.y);
            }
        }
        #endregion

        #region 播放与导出
        /// <summary>
        /// While it is true the audio output's pulls play the project from PlayIndex, the sample
        /// under the play cursor.
        /// </summary>
        public bool IsPlay;
        private int PlayIndex;

        /// <summary>
        /// Space or the menu: plays from the cursor, or stops where playback has got to.
        /// </summary>
        public void PlayOrStop()
        {
            IsPlay = !IsPlay;
            if (IsPlay)
            {
                PlayIndex = EditProject.Pos2Index(CursorPos);
            }
            DrawPlayCursor();
        }

        /// <summary>
        /// The play cursor follows the samples pulled so far; the render threads start from it.
        /// </summary>
        private void DrawPlayCursor()
        {
            CursorPos = (float)EditProject.Index2Pos(PlayIndex);
            DrawTrackCursor();
            DrawPianoCursor();
        }

        /// <summary>
        /// The audio output's pull: the sum of the tracks that sound (solo and mute as in the
        /// mixdown), from their ±32768 scale to ±1. Playback stops at the end of the editor's
        /// length, where the note tracks' curves end.
        /// </summary>
        private void OnAudioFilterRead(float[] data, int channels)
        {
            if (!IsPlay)
            {
                return;
            }
            int count = Math.Min(data.Length / channels, EditProject.Pos2Index(Duration) - PlayIndex);
            if (count <= 0)
            {
                IsPlay = false;
                return;
            }
            EditProject.CorrectHasSolo();
            foreach (Track track in EditProject.Tracks)
            {
                if (track.HasVoice)
                {
                    float[] floats = track.GetFloatData(PlayIndex, count);
                    for (int i = 0; i < count; i++)
                    {
                        for (int c = 0; c < channels; c++)
                        {
                            data[i * channels + c] += floats[2 * i + Math.Min(c, 1)] / PCM.Max16BitData;
                        }
                    }
                }
            }
            PlayIndex += count;
        }

        private delegate void WriteWAVHandle(string path, out string info, out int index, out int total, out float progress);

        /// <summary>
        /// Menu: the mixdown of the tracks that sound, the edited track, and its harmonic and noise
        /// parts, each written to a wav on a thread of its own while the progress window shows it.
        /// </summary>
        public void ExportMix() => ExportWAV("导出混音", EditProject.WriteWAV);
        public void ExportTrack() => ExportWAV("导出音轨", EditTrack.WriteWAV);
        public void ExportHarmonic() => ExportWAV("导出浊音", EditTrack.WriteHarmonic);
        public void ExportNoise() => ExportWAV("导出气声", EditTrack.WriteNoise);

        private void ExportWAV(string title, WriteWAVHandle write)
        {
            string path = FileHandle.SaveFile(title, "wav");
            if (path == null)
            {
                return;
            }
            string info = "";
            int index = 0, total = 1;
            float progress = 0;
            string result = "已导出：" + path;
            System.Threading.Thread thread = new System.Threading.Thread(() =>
            {
                try
                {
                    write(path, out info, out index, out total, out progress);
                }
                catch (Exception e) when (!(e is System.Threading.ThreadAbortException))
                {
                    result = "导出失败：" + e.Message;
                }
            });
            ProgressWindow.Show(thread, () => info, () => index, () => total, () => progress, () => result = "已取消导出", () => ShowMessage(result));
        }
        #endregion

        #region 游标
        /// <summary>
        /// A click on the ruler's bar numbers puts the cursor there, on the grid; playback starts
        /// from it.
        /// </summary>
        public void SetCursor()
        {
            CursorPos = Pos2TrackQuantificationPos(TrackMouseX2Pos(Input.mousePosition.x));
            DrawPianoCursor();
            DrawTrackCursor();
        }

        public void DrawPianoCursor()
        {
            SetX(PianoCursor, Pos2PianoX(CursorPos));
        }
        public void DrawPianoStart()
        {
            SetX(PianoStart, Pos2PianoX(StartPos));
        }
        public void DrawPianoEnd()
        {
            SetX(PianoEnd, Pos2PianoX(EndPos));
        }
        /// <summary>
        /// The track markers share their content with the track rows, so they are moved to the
        /// front to stay above rows created later.
        /// </summary>
        public void DrawTrackCursor()
        {
            SetX(TrackCursor, Pos2TrackX(CursorPos));
            TrackCursor.SetAsLastSibling();
        }
        public void DrawTrackStart()
        {
            SetX(TrackStart, Pos2TrackX(StartPos));
            TrackStart.SetAsLastSibling();
        }
        public void DrawTrackEnd()
        {
            SetX(TrackEnd, Pos2TrackX(EndPos));
            TrackEnd.SetAsLastSibling();
        }
        private static void SetX(RectTransform rect, float x)
        {
            rect.anchoredPosition = new Vector2(x, rect.anchoredPosition.y);
        }
        #endregion

        /// <summary>
        /// Logs the message and shows it in the message bar when there is one.
        /// </summary>
        public void ShowMessage(string message)
        {
            Debug.Log(message);
            if (Message != null)
            {
                Message.text = message;
            }
        }
    }
}
