// Stand-in for the game engine's player: the scene of the Editor program.
using System;
using System.IO;
using System.Reflection;
using BrabeVia;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;
using MenuButton = BrabeVia.Button;
using UButton = UnityEngine.UI.Button;

namespace Player
{
    public static partial class Scenes
    {
        /// <summary>
        /// The editor: VSEditor on the root canvas (1920 x 1080, scale factor 1) with the menu bar,
        /// the toolbar, the track window (ruler, track panels, rows), the piano roll (time axis,
        /// view, lanes), the context menus and colour panels, the colour picker, the UI scale panel
        /// and the prefabs of notes, bar numbers, track panels and rows, and tempo and time
        /// signature markers. Every rect is placed by its pivot (the stand-in has no anchoring).
        /// </summary>
        public static void Editor()
        {
            EditorScene.Build();
        }

        private static class EditorScene
        {
            private static VSEditor editor;
            private static Function function;
            private static TrackAxisRender axis;

            public static void Build()
            {
                GameObject canvas = Node("Canvas", null, 0, 0, 1920, 1080);
                CanvasScaler scaler = canvas.AddComponent<CanvasScaler>();
                editor = canvas.AddComponent<VSEditor>();
                // Playback: the output pulls VSEditor.OnAudioFilterRead through a source on its object.
                canvas.AddComponent<AudioSource>();
                editor.CanvasScaler = scaler;
                editor.DefaultSingerPath = DefaultSinger();
                Texture2D blank = new Texture2D(1, 1);
                editor.MonoTrackHead = Sprite.Create(blank, new Rect(0, 0, 1, 1), Vector2.zero);
                editor.StereoTrackHead = Sprite.Create(blank, new Rect(0, 0, 1, 1), Vector2.zero);

                function = Node("Function", canvas.transform, 0, 0, 0, 0).AddComponent<Function>();
                function.VSEditor = editor;
                editor.Function = function;

                BuildPrefabs();
                BuildTrackWindow(canvas.transform);
                BuildPianoWindow(canvas.transform);
                BuildMenus(canvas.transform);
                BuildToolbar(canvas.transform);
                BuildPanels(canvas.transform);
                BuildColorPicker(canvas.transform);
                BuildScale(canvas.transform);
            }

            /// <summary>
            /// The singer folder shipped with the program: BrabeVia/Data/Singers/Default,
            /// found upward from where the host runs.
            /// </summary>
            private static string DefaultSinger()
            {
                for (DirectoryInfo dir = new DirectoryInfo(AppDomain.CurrentDomain.BaseDirectory); dir != null; dir = dir.Parent)
                {
                    string path = Path.Combine(dir.FullName, "BrabeVia", "Data", "Singers", "Default");
                    if (Directory.Exists(path))
                    {
                        return path;
                    }
                }
                return "";
            }

            // ---- the track window ----

            private static void BuildTrackWindow(Transform canvas)
            {
                float width = 1620;

                // The corner left of the ruler, with its labels and lines.
                Image corner = Img("TrackAxisSide", canvas, 0, 940, 300, 60, new Color(0.8f, 0.8f, 0.8f));
                Text barLabel = Label("BarLabel", corner.transform, 5, 40, 100, 20, "小节");
                Text tempoLabel = Label("TempoLabel", corner.transform, 5, 20, 100, 20, "速度");
                Text beatLabel = Label("BeatLabel", corner.transform, 5, 0, 100, 20, "节拍");
                Image sideH = Img("SideHLine", corner.transform, 0, 0, 300, 1, new Color(0.5f, 0.5f, 0.5f));
                Image sideV = Img("SideVLine", corner.transform, 299, 0, 1, 60, new Color(0.5f, 0.5f, 0.5f));

                // The ruler: bar numbers, tempo and time-signature rows on a content that scrolls
                // in x with the tracks.
                Image axisView = Img("TrackAxis", canvas, 300, 940, width, 60, new Color(0.8f, 0.8f, 0.8f));
                GameObject axisContent = Node("TrackAxisInterface", axisView.transform, 0, 0, width, 60);
                axis = axisContent.AddComponent<TrackAxisRender>();
                axis.VSEditor = editor;
                axis.Self = (RectTransform)axisContent.transform;
                axis.View = (RectTransform)axisView.transform;
                axis.Back = new Color(0.8f, 0.8f, 0.8f);
                axis.BarLine = new Color(0.3f, 0.3f, 0.3f);
                axis.BeatLine = new Color(0.45f, 0.45f, 0.45f);
                axis.QuantificationLine = new Color(0.6f, 0.6f, 0.6f);
                axis.TBBack = new Color(0.7f, 0.7f, 0.75f);
                axis.TBText = new Color(0.1f, 0.1f, 0.1f);
                GameObject barIndex = Node("BarIndex", axisContent.transform, 0, 40, width, 20);
                // Persistent listeners are added here while the scene is being built. In Unity
                // they are added in the editor (UnityEventTools in UnityEditor.Events) and saved
                // with the scene, and play code adds only runtime listeners through AddListener.
                barIndex.AddComponent<Click>().leftClick.AddPersistentListener(editor.SetCursor);
                Image tempo = Img("Tempo", axisContent.transform, 0, 20, width, 20, Color.clear);
                tempo.gameObject.AddComponent<Click>().leftDoubleClick.AddPersistentListener(editor.AddTempo);
                Image beat = Img("Beat", axisContent.transform, 0, 0, width, 20, Color.clear);
                beat.gameObject.AddComponent<Click>().leftDoubleClick.AddPersistentListener(editor.AddBeat);
                Image hLine = Img("HLine", axisView.transform, 0, 0, width, 1, new Color(0.5f, 0.5f, 0.5f));
                editor.TrackAxisRender = axis;
                editor.Tempo = tempo.transform;
                editor.Beat = beat.transform;

                // The track panels' column and the track rows' view, both with their top-left
                // corner at the pivot; their contents scroll down through the rows.
                Image trackList = Img("TrackList", canvas, 0, 940, 300, 300, new Color(0.85f, 0.85f, 0.85f), 0, 1);
                GameObject panels = Node("TrackPanelContent", trackList.transform, 0, 0, 300, 0, 0, 1);
                Image trackWindow = Img("TrackWindow", canvas, 300, 940, width, 300, new Color(0.85f, 0.85f, 0.85f), 0, 1);
                GameObject content = Node("TrackInterface", trackWindow.transform, 0, 0, width, 0, 0, 1);
                TrackWindowRender render = content.AddComponent<TrackWindowRender>();
                render.VSEditor = editor;
                render.Self = (RectTransform)content.transform;
                render.View = (RectTransform)trackWindow.transform;
                render.BarIndexRect = (RectTransform)barIndex.transform;
                render.TrackWindow = trackWindow;
                render.TrackList = trackList;
                render.Line = new Color(0.9f, 0.9f, 0.9f);
                render.BarLine = new Color(0.5f, 0.5f, 0.5f);
                render.BeatLine = new Color(0.75f, 0.75f, 0.75f);
                editor.TrackWindowRender = render;
                editor.TrackWindow = (RectTransform)trackWindow.transform;
                editor.TrackInterface = (RectTransform)content.transform;
                editor.TrackPanelContent = (RectTransform)panels.transform;

                Image cursor = Img("TrackCursor", content.transform, 0, 0, 2, 1000, Color.red, 0.5f, 1);
                Image cursorHead = Img("CursorHead", cursor.transform, 0, 0, 10, 10, Color.red, 0.5f, 1);
                Image start = Img("TrackStart", content.transform, 0, 0, 2, 1000, Color.blue, 0.5f, 1);
                Image end = Img("TrackEnd", content.transform, 0, 0, 2, 1000, Color.blue, 0.5f, 1);
                editor.TrackCursor = (RectTransform)cursor.transform;
                editor.TrackStart = (RectTransform)start.transform;
                editor.TrackEnd = (RectTransform)end.transform;

                axis.AxisBack = new System.Collections.Generic.List<Image> { axisView, corner };
                axis.HLine = new System.Collections.Generic.List<Image> { hLine };
                axis.SideHLine = new System.Collections.Generic.List<Image> { sideH };
                axis.SideVLine = new System.Collections.Generic.List<Image> { sideV };
                axis.Text = new System.Collections.Generic.List<Text> { barLabel, tempoLabel, beatLabel };
                axis.Cursor = new System.Collections.Generic.List<Image> { cursor };
                axis.CursorHead = new System.Collections.Generic.List<Image> { cursorHead };
                axis.StartAndEnd = new System.Collections.Generic.List<Image> { start, end };

                // Shown while editing a marker (BPM/BEAT double click).
                InputField tempoInput = Field("TempoInput", canvas, 0, 0, 60, 20, false);
                tempoInput.onEndEdit.AddPersistentListener(text => editor.OnTempoInputEnd());
                InputField beatInput = Field("BeatInput", canvas, 0, 0, 60, 20, false);
                beatInput.onEndEdit.AddPersistentListener(text => editor.OnBeatInputEnd());
                editor.TempoInput = tempoInput;
                editor.BeatInput = beatInput;
            }

            // ---- the piano roll ----

            private static void BuildPianoWindow(Transform canvas)
            {
                float width = 1860;
                GameObject window = Node("PianoWindow", canvas, 0, 0, 1920, 620);
                PianoWindow piano = window.AddComponent<PianoWindow>();
                piano.VSEditor = editor;
                editor.PianoWindow = piano;

                Image timeAxis = Img("PianoTimeAxis", window.transform, 60, 600, width, 20, new Color(0.8f, 0.8f, 0.8f));
                GameObject timeContent = Node("PianoTimeAxisInterface", timeAxis.transform, 0, 0, width, 20);
                editor.PianoTimeAxisInterface = (RectTransform)timeContent.transform;
                axis.AxisBack.Add(timeAxis);

                // The view and its scrolled content, key 0 at the content's bottom; it starts at
                // A4 (key 57) near the bottom of the view.
                Image view = Img("PianoView", window.transform, 60, 200, width, 400, Color.white);
                editor.Image = view;
                GameObject content = Node("PianoInterface", view.transform, 0, -57 * 20 + 100, width, 128 * 20);
                PianoWindowRender render = content.AddComponent<PianoWindowRender>();
                render.VSEditor = editor;
                render.PianoWindow = piano;
                render.Self = (RectTransform)content.transform;
                render.View = (RectTransform)view.transform;
                render.WriteKey = new Color(0.95f, 0.95f, 0.95f);
                render.BlackKey = new Color(0.85f, 0.85f, 0.87f);
                render.KeyLine = new Color(0.8f, 0.8f, 0.8f);
                render.GroupLine = new Color(0.6f, 0.6f, 0.6f);
                render.BarLine = new Color(0.4f, 0.4f, 0.4f);
                render.BeatLine = new Color(0.6f, 0.6f, 0.6f);
                render.QuantificationLine = new Color(0.8f, 0.8f, 0.8f);
                editor.PianoWindowRender = render;
                editor.PianoInterface = (RectTransform)content.transform;
                Image cursor = Img("PianoCursor", content.transform, 0, 0, 2, 128 * 20, Color.red, 0.5f, 0);
                Image start = Img("PianoStart", content.transform, 0, 0, 2, 128 * 20, Color.blue, 0.5f, 0);
                Image end = Img("PianoEnd", content.transform, 0, 0, 2, 128 * 20, Color.blue, 0.5f, 0);
                editor.PianoCursor = (RectTransform)cursor.transform;
                editor.PianoStart = (RectTransform)start.transform;
                editor.PianoEnd = (RectTransform)end.transform;
                axis.Cursor.Add(cursor);
                axis.StartAndEnd.Add(start);
                axis.StartAndEnd.Add(end);

                // The pitch curve lies over the roll; notes and the editors placed on notes sit in
                // a content that does not scroll.
                piano.PIT = Lane<PIT>("PIT", view.transform, 0, 0, width, 400);
                GameObject notes = Node("NotesContent", view.transform, 0, 0, width, 400);
                render.NotesContent = (RectTransform)notes.transform;
                InputField lyric = Field("LyricInput", notes.transform, 0, 0, 100, 20, false);
                lyric.onEndEdit.AddPersistentListener(text => piano.OnLyricInputEnd());
                editor.LyricInput = lyric;
                GameObject preview = Node("NewNotePreview", notes.transform, 0, 0, 100, 20);
                Img("Back", preview.transform, 0, 0, 100, 20, Color.gray);
                preview.SetActive(false);
                editor.NewNotePreview = preview;
                GameObject anchor = Node("Anchor", notes.transform, 0, 0, 100, 20);
                piano.Anchor = anchor.AddComponent<Anchor>();
                piano.Anchor.VSEditor = editor;
                anchor.SetActive(false);
                GameObject sampleList = Node("SampleList", notes.transform, 0, 0, 120, 20);
                piano.SampleList = (RectTransform)sampleList.transform;
                piano.SampleChoose = DropdownBox("SampleChoose", sampleList.transform, 0, 0, 120, 20);
                piano.SampleChoose.onValueChanged.AddPersistentListener(piano.OnSampleChoose);
                sampleList.SetActive(false);
                piano.SymbolInput = Field("SymbolInput", notes.transform, 0, 0, 60, 20, false);
                piano.SymbolInput.onEndEdit.AddPersistentListener(text => piano.OnSymbolInputEnd());

                // The parameter lanes below the roll, drawn in the view's x.
                GameObject lanes = Node("Parameter", window.transform, 60, 0, width, 200);
                piano.DYN = Lane<DYN>("DYN", lanes.transform, 0, 0, width, 200);
                piano.STR = Lane<STR>("STR", lanes.transform, 0, 0, width, 200);
                piano.BRI = Lane<BRI>("BRI", lanes.transform, 0, 0, width, 200);
                piano.VOC = Lane<VOC>("VOC", lanes.transform, 0, 0, width, 200);
                piano.BRE = Lane<BRE>("BRE", lanes.transform, 0, 0, width, 200);
                piano.GEN = Lane<GEN>("GEN", lanes.transform, 0, 0, width, 200);
                piano.GWL = Lane<GWL>("GWL", lanes.transform, 0, 0, width, 200);
                piano.XSY = Lane<XSY>("XSY", lanes.transform, 0, 0, width, 200);
                piano.XSY.P_Sample = SamplePrefab();
                piano.CUR = Lane<CUR>("CUR", lanes.transform, 0, 0, width, 200);
                GameObject wave = Node("NoteTrackWaveRender", lanes.transform, 0, 100, width, 200, 0, 0.5f);
                NoteTrackWaveRender waveRender = wave.AddComponent<NoteTrackWaveRender>();
                waveRender.VSEditor = editor;
                editor.NoteTrackWaveRender = waveRender;
                GameObject record = Node("RecordWaveRender", lanes.transform, 0, 100, width, 200, 0, 0.5f);
                editor.RecordWaveRender = record.AddComponent<RecordWaveRender>();

                // Show and Edit toggles of each lane, one row each, left of the lanes.
                GameObject buttons = Node("ParameterButtons", window.transform, 0, 0, 60, 200);
                Color[] colors = { new Color(0.9f, 0.3f, 0.3f), new Color(0.9f, 0.6f, 0.2f), new Color(0.8f, 0.8f, 0.2f), new Color(0.3f, 0.8f, 0.3f), new Color(0.3f, 0.7f, 0.9f), new Color(0.3f, 0.4f, 0.9f), new Color(0.6f, 0.3f, 0.9f), new Color(0.9f, 0.3f, 0.7f), new Color(0.2f, 0.2f, 0.2f), new Color(0.5f, 0.5f, 0.5f) };
                string[] names = { "DYN", "STR", "BRI", "VOC", "BRE", "GEN", "GWL", "XSY", "PIT", "CUR" };
                Graphic[] graphics = { piano.DYN, piano.STR, piano.BRI, piano.VOC, piano.BRE, piano.GEN, piano.GWL, piano.XSY, piano.PIT, piano.CUR };
                for (int i = 0; i < names.Length; i++)
                {
                    Toggle show = ToggleBox(names[i] + "Show", buttons.transform, 0, 180 - 18 * i, 30, 18, names[i], names[i] == "DYN" || names[i] == "PIT");
                    Toggle edit = ToggleBox(names[i] + "Edit", buttons.transform, 30, 180 - 18 * i, 30, 18, "E", false);
                    Graphic lane = graphics[i];
                    // SetField writes the lane's field given by its name as a string. In Unity,
                    // serialized fields, private ones included, are filled from the scene's data
                    // instead.
                    SetField(lane, "Show", show);
                    SetField(lane, "Edit", edit);
                    SetField(lane, "Color", colors[i]);
                    // A lane draws only while shown, so switching redraws it.
                    MethodInfo draw = lane.GetType().GetMethod("Draw");
                    show.onValueChanged.AddPersistentListener(on => draw.Invoke(lane, null));
                    edit.onValueChanged.AddPersistentListener(on => draw.Invoke(lane, null));
                    function.ParameterButton.Add(show.GetComponent<Image>());
                    function.ParameterButton.Add(edit.GetComponent<Image>());
                    function.ParameterText.Add(show.transform.Find("Text").GetComponent<Text>());
                    function.ParameterText.Add(edit.transform.Find("Text").GetComponent<Text>());
                }
                waveRender.WaveEdit = ToggleBox("WaveEdit", buttons.transform, 0, 0, 30, 18, "W", false);
                waveRender.Compress = ToggleBox("Compress", buttons.transform, 30, 0, 30, 18, "C", false);
                // The cut marks shown in edit mode are rebuilt by CUR.Draw, which redraws the wave.
                waveRender.WaveEdit.onValueChanged.AddPersistentListener(on => piano.CUR.Draw());
                waveRender.Threshold = Label("Threshold", wave.transform, 0, 80, 60, 20, "0");
                waveRender.Ratio = Label("Ratio", wave.transform, 60, 80, 60, 20, "1");
                waveRender.Gain = Label("Gain", wave.transform, 120, 80, 60, 20, "0");
            }

            private static T Lane<T>(string name, Transform parent, float x, float y, float w, float h) where T : Graphic
            {
                T lane = Node(name, parent, x, y, w, h).AddComponent<T>();
                SetField(lane, "VSEditor", editor);
                return lane;
            }

            // ---- menus ----

            private static void BuildMenus(Transform canvas)
            {
                Image bar = Img("Menu", canvas, 0, 1050, 1920, 30, new Color(0.93f, 0.93f, 0.93f));
                function.Back.Add(bar);
                function.Line = Img("Line", bar.transform, 0, 0, 1920, 1, new Color(0.6f, 0.6f, 0.6f));

                Transform file = Menu(bar.transform, "File", "文件", 5);
                Entry(file, "Open", "打开", "Ctrl+O", editor.OpenProject);
                Entry(file, "Save", "保存", "Ctrl+S", editor.SaveProject);
                Entry(file, "SaveAs", "另存为", "", editor.SaveProjectAs);
                Entry(file, "ExportSVP", "导出svp", "", editor.ExportSVP);

                Transform track = Menu(bar.transform, "Track", "音轨", 0);
                Entry(track, "NewNoteTrack", "新建音符轨", "", editor.NewNoteTrack);
                Entry(track, "NewMonoTrack", "新建单声道音轨", "", editor.NewMonoTrack);
                Entry(track, "NewStereoTrack", "新建立体声音轨", "", editor.NewStereoTrack);
                Entry(track, "DeleteTrack", "删除音轨", "", editor.DeleteSelectedTracks);

                Transform edit = Menu(bar.transform, "Edit", "编辑", 1);
                Entry(edit, "Undo", "撤销", "Ctrl+Z", editor.Undo);
                Entry(edit, "Redo", "重做", "Ctrl+Y", editor.Redo);
                Entry(edit, "Shake", "抖动", "", editor.PianoWindow.Shake);

                // Themes: saving, and a picker for each colour of the piano roll and the ruler.
                Transform color = Menu(bar.transform, "Color", "配色", 2);
                InputField name = Field("ColorName", color, 0, 0, 200, 24, true);
                Place(name.gameObject, 0, -24, 200, 24);
                name.onEndEdit.AddPersistentListener(editor.SaveColorSettingAs);
                Entry(color, "SaveColor", "保存配色", "", editor.SaveColorSetting);
                PianoWindowRender piano = editor.PianoWindowRender;
                Entry(color, "PianoWriteKey", "白键", "", piano.ShowWriteKey);
                Entry(color, "PianoBlackKey", "黑键", "", piano.ShowBlackKey);
                Entry(color, "PianoKeyLine", "键线", "", piano.ShowKeyLine);
                Entry(color, "PianoGroupLine", "八度线", "", piano.ShowGroupLine);
                Entry(color, "PianoBarLine", "小节线", "", piano.ShowBarLine);
                Entry(color, "PianoBeatLine", "拍线", "", piano.ShowBeatLine);
                Entry(color, "PianoQuantificationLine", "量化线", "", piano.ShowQuantificationLine);
                Entry(color, "PianoImage", "钢琴窗背景", "", piano.ShowImage);
                Entry(color, "TrackAxisBack", "标尺背景", "", axis.ShowBack);
                Entry(color, "TrackAxisBarLine", "标尺小节线", "", axis.ShowBarLine);
                Entry(color, "TrackAxisBeatLine", "标尺拍线", "", axis.ShowBeatLine);
                Entry(color, "TrackAxisQuantificationLine", "标尺量化线", "", axis.ShowQuantificationLine);
                Entry(color, "TrackAxisHLine", "标尺横线", "", axis.ShowHLine);
                Entry(color, "TrackAxisSideHLine", "侧栏横线", "", axis.ShowSideHLine);
                Entry(color, "TrackAxisSideVLine", "侧栏竖线", "", axis.ShowSideVLine);
                Entry(color, "TrackAxisText", "标尺文字", "", axis.ShowText);
                Entry(color, "TrackAxisTBBack", "速度节拍背景", "", axis.ShowTBBack);
                Entry(color, "TrackAxisTBText", "速度节拍文字", "", axis.ShowTBText);
                Entry(color, "TrackAxisCursor", "游标", "", axis.ShowCursor);
                Entry(color, "TrackAxisCursorHead", "游标头", "", axis.ShowCursorHead);
                Entry(color, "TrackAxisStartAndEnd", "起止标记", "", axis.ShowStartAndEnd);

                Transform play = Menu(bar.transform, "Play", "播放", 3);
                Entry(play, "PlayOrStop", "播放/停止", "Space", editor.PlayOrStop);
                Transform export = Menu(bar.transform, "ExportWAV", "导出音频", 4);
                Entry(export, "Mix", "混音", "", editor.ExportMix);
                Entry(export, "Track", "音轨", "", editor.ExportTrack);
                Entry(export, "Harmonic", "浊音", "", editor.ExportHarmonic);
                Entry(export, "Noise", "气声", "", editor.ExportNoise);
            }

            /// <summary>
            /// A top menu: a Toggle that shows its panel while on; the entries (BrabeVia.Button)
            /// turn it off when clicked.
            /// </summary>
            private static Transform Menu(Transform bar, string name, string label, int index)
            {
                Toggle toggle = ToggleBox(name, bar, 80 * index, 0, 80, 30, label, false);
                Image highLight = Img("HighLight", toggle.transform, 0, 0, 80, 2, new Color(0.3f, 0.5f, 0.9f));
                function.Button.Add(toggle.GetComponent<Image>());
                function.ButtonHighLight.Add(highLight);
                function.Text.Add(toggle.transform.Find("Text").GetComponent<Text>());
                Image panel = Img("Panel", toggle.transform, 0, 0, 200, 0, new Color(0.97f, 0.97f, 0.97f), 0, 1);
                function.ButtonBack.Add(panel);
                panel.gameObject.SetActive(false);
                toggle.onValueChanged.AddPersistentListener(on => panel.gameObject.SetActive(on));
                return panel.transform;
            }

            /// <summary>
            /// A menu entry (BrabeVia.Button) below the panel's other children; its click calls
            /// the handler.
            /// </summary>
            private static MenuButton Entry(Transform panel, string name, string label, string key, UnityAction call)
            {
                int row = panel.childCount;
                Image image = Img(name, panel, 0, -24 * (row + 1), 200, 24, new Color(0.97f, 0.97f, 0.97f));
                RectTransform rect = (RectTransform)panel;
                rect.sizeDelta = new Vector2(rect.sizeDelta.x, 24 * (row + 1));
                Text text = Label("Name", image.transform, 5, 0, 140, 24, label);
                Text fastKey = Label("Key", image.transform, 145, 0, 55, 24, key);
                MenuButton button = image.gameObject.AddComponent<MenuButton>();
                button.Color = new Color(0.97f, 0.97f, 0.97f);
                button.HighLightColor = new Color(0.8f, 0.87f, 1f);
                button.TextColor = new Color(0.1f, 0.1f, 0.1f);
                button.TextHighLightColor = Color.black;
                SetField(button, "image", image);
                SetField(button, "buttonName", text);
                SetField(button, "fastKey", fastKey);
                ((UnityEvent)typeof(MenuButton).GetField("m_OnClick", BindingFlags.Instance | BindingFlags.NonPublic).GetValue(button)).AddPersistentListener(call);
                return button;
            }

            private static void BuildToolbar(Transform canvas)
            {
                Image bar = Img("Toolbar", canvas, 0, 1000, 1920, 50, new Color(0.93f, 0.93f, 0.93f));
                function.Back.Add(bar);
                editor.TrackChoose = DropdownBox("TrackChoose", bar.transform, 10, 15, 200, 24);
                editor.TrackChoose.onValueChanged.AddPersistentListener(editor.OnTrackChoose);
                editor.PianoQuantification = DropdownBox("PianoQuantification", bar.transform, 220, 15, 80, 24);
                editor.PianoQuantification.onValueChanged.AddPersistentListener(editor.OnPianoQuantificationChange);
                editor.TrackQuantification = DropdownBox("TrackQuantification", bar.transform, 310, 15, 80, 24);
                editor.TrackQuantification.onValueChanged.AddPersistentListener(editor.OnTrackQuantificationChange);
                editor.ColorChoose = DropdownBox("ColorChoose", bar.transform, 400, 15, 160, 24);
                editor.ColorChoose.onValueChanged.AddPersistentListener(editor.ChangeColorSetting);
                editor.InputDevices = DropdownBox("InputDevices", bar.transform, 570, 15, 160, 24);
                editor.Message = Label("Message", bar.transform, 740, 15, 1170, 24, "");
            }

            /// <summary>
            /// The context menus of the track rows and the colour panels (C + click on a row or
            /// on a track panel); each entry hides its panel when clicked.
            /// </summary>
            private static void BuildPanels(Transform canvas)
            {
                Image noteTrackMenu = Img("NoteTrackMenu", canvas, 0, 0, 200, 0, new Color(0.97f, 0.97f, 0.97f), 0, 1);
                Entry(noteTrackMenu.transform, "DeleteTrack", "删除音轨", "", editor.DeleteMenuTrack);
                Image audioTrackMenu = Img("AudioTrackMenu", canvas, 0, 0, 200, 0, new Color(0.97f, 0.97f, 0.97f), 0, 1);
                Entry(audioTrackMenu.transform, "DeleteTrack", "删除音轨", "", editor.DeleteMenuTrack);
                Image sequenceMenu = Img("SequenceMenu", canvas, 0, 0, 200, 0, new Color(0.97f, 0.97f, 0.97f), 0, 1);
                Image trackColor = Img("TrackColor", canvas, 860, 600, 200, 0, new Color(0.97f, 0.97f, 0.97f), 0, 1);
                Entry(trackColor.transform, "TrackBack", "音轨背景", "", editor.TrackWindowRender.ShowLine);
                Entry(trackColor.transform, "TrackWindow", "音轨窗口", "", editor.TrackWindowRender.ShowTrackWindow);
                Entry(trackColor.transform, "TrackBarLine", "音轨小节线", "", editor.TrackWindowRender.ShowBarLine);
                Entry(trackColor.transform, "TrackBeatLine", "音轨拍线", "", editor.TrackWindowRender.ShowBeatLine);
                Image singerColor = Img("SingerColor", canvas, 860, 600, 200, 0, new Color(0.97f, 0.97f, 0.97f), 0, 1);
                Entry(singerColor.transform, "Color", "颜色", "", editor.ShowSingerColor);
                Entry(singerColor.transform, "SelectedColor", "选中颜色", "", editor.ShowSingerSelectedColor);
                foreach (Image panel in new[] { noteTrackMenu, audioTrackMenu, sequenceMenu, trackColor, singerColor })
                {
                    panel.gameObject.SetActive(false);
                }
                editor.NoteTrackMenu = noteTrackMenu.gameObject;
                editor.AudioTrackMenu = audioTrackMenu.gameObject;
                editor.SequenceMenu = sequenceMenu.gameObject;
                editor.TrackColor = trackColor.gameObject;
                editor.SingerColor = singerColor.gameObject;

                // The progress of a wav export (shown by ProgressWindow.Show): texts, the bar's
                // fill in its area, and the stop button.
                Image progress = Img("ProgressWindow", canvas, 760, 480, 400, 120, new Color(0.95f, 0.95f, 0.95f));
                ProgressWindow window = progress.gameObject.AddComponent<ProgressWindow>();
                window.Info = Label("Info", progress.transform, 10, 85, 380, 24, "");
                window.Value = Label("Value", progress.transform, 10, 60, 380, 24, "");
                Image area = Img("Area", progress.transform, 10, 40, 380, 12, new Color(0.8f, 0.8f, 0.8f));
                window.Area = (RectTransform)area.transform;
                window.Fill = (RectTransform)Img("Fill", area.transform, 0, 0, 0, 12, new Color(0.3f, 0.5f, 0.9f)).transform;
                PushButton("Stop", progress.transform, 310, 5, 80, 24, "停止").onClick.AddPersistentListener(window.OnStop);
                progress.gameObject.SetActive(false);
                editor.ProgressWindow = window;
            }

            // ---- the colour picker and the UI scale ----

            private static void BuildColorPicker(Transform canvas)
            {
                Image panel = Img("ColorPicker", canvas, 760, 340, 400, 400, new Color(0.9f, 0.9f, 0.9f));
                ColorPicker picker = panel.gameObject.AddComponent<ColorPicker>();
                picker.Image = panel;
                picker.Self = (RectTransform)panel.transform;
                // The hue ring (250 x 250 around its centre) with the turning marker, and the
                // saturation-value square inside it.
                picker.HImage = Img("HImage", panel.transform, 150, 250, 250, 250, Color.white, 0.5f, 0.5f);
                GameObject hPoint = Node("HPointRoot", panel.transform, 150, 250, 0, 0);
                picker.HPoint = (RectTransform)hPoint.transform;
                Img("HPoint", hPoint.transform, 105, 0, 20, 20, Color.white, 0.5f, 0.5f);
                picker.SVImage = Img("SVImage", panel.transform, 100, 200, 100, 100, Color.white);
                picker.SVPoint = (RectTransform)Img("SVPoint", picker.SVImage.transform, 0, 0, 10, 10, Color.white, 0.5f, 0.5f).transform;
                picker.ColorSample = Img("ColorSample", panel.transform, 290, 320, 100, 60, Color.white);
                string[] channels = { "R", "G", "B", "A" };
                for (int i = 0; i < 4; i++)
                {
                    float y = 90 - 22 * i;
                    Image strip = Img(channels[i] + "Image", panel.transform, 30, y, 256, 18, Color.white);
                    Slider slider = SliderBox(channels[i] + "Slider", panel.transform, 30, y, 256, 18, 0, 255, true, 0);
                    InputField field = Field(channels[i] + "Text", panel.transform, 295, y, 50, 18, true);
                    SetField(picker, channels[i] + "Image", strip);
                    SetField(picker, channels[i] + "Slider", slider);
                    SetField(picker, channels[i] + "Text", field);
                    MethodInfo sliderChange = typeof(ColorPicker).GetMethod("On" + channels[i] + "SliderChange");
                    MethodInfo inputChange = typeof(ColorPicker).GetMethod("On" + channels[i] + "InputChange");
                    slider.onValueChanged.AddPersistentListener(v => sliderChange.Invoke(picker, null));
                    field.onValueChanged.AddPersistentListener(t => inputChange.Invoke(picker, null));
                }
                string[] hsv = { "H", "S", "V" };
                for (int i = 0; i < 3; i++)
                {
                    InputField field = Field(hsv[i] + "Text", panel.transform, 290, 290 - 22 * i, 50, 18, true);
                    SetField(picker, hsv[i] + "Text", field);
                    MethodInfo inputChange = typeof(ColorPicker).GetMethod("On" + hsv[i] + "InputChange");
                    field.onValueChanged.AddPersistentListener(t => inputChange.Invoke(picker, null));
                }
                UButton yes = PushButton("Yes", panel.transform, 230, 5, 80, 24, "确定");
                yes.onClick.AddPersistentListener(picker.Yes);
                UButton no = PushButton("No", panel.transform, 315, 5, 80, 24, "取消");
                no.onClick.AddPersistentListener(picker.No);
                panel.gameObject.SetActive(false);
                editor.ColorPicker = picker;
            }

            private static void BuildScale(Transform canvas)
            {
                GameObject scaleObject = Node("Scale", canvas, 0, 0, 0, 0);
                BrabeVia.Scale scale = scaleObject.AddComponent<BrabeVia.Scale>();
                Image back = Img("Back", scaleObject.transform, 760, 500, 400, 60, new Color(0.9f, 0.9f, 0.9f));
                Image sliderBack = Img("SliderBack", back.transform, 20, 20, 360, 20, new Color(0.8f, 0.8f, 0.8f));
                Image sliderFrame = Img("SliderFrame", back.transform, 20, 20, 360, 20, new Color(0.5f, 0.5f, 0.5f));
                Slider slider = SliderBox("Slider", back.transform, 20, 20, 360, 20, -6, 18, false, 0);
                Image handle = Img("Handle", slider.transform, 0, 0, 10, 20, new Color(0.3f, 0.3f, 0.3f));
                slider.onValueChanged.AddPersistentListener(v => scale.OnScaleChange());
                back.gameObject.SetActive(false);
                function.SliderBack.Add(sliderBack);
                function.SliderFrame.Add(sliderFrame);
                function.SliderHandle.Add(handle);
                scale.Back = back.gameObject;
                scale.Slider = slider;
                scale.CanvasScaler = editor.CanvasScaler;
                scale.ColorPicker = editor.ColorPicker;
                scale.Function = function;
                editor.Scale = scale;
            }

            // ---- prefabs ----

            /// <summary>
            /// A syllable boundary's cell in the XSY lane, centred on its pivot: the sample on the
            /// left half, the symbol on the right.
            /// </summary>
            private static GameObject SamplePrefab()
            {
                GameObject cell = Prefab("P_Sample", typeof(Image), typeof(Sample));
                Place(cell, 0, 0, 80, 20, 0.5f, 0);
                Sample sample = cell.GetComponent<Sample>();
                sample.SampleText = Label("SampleText", cell.transform, -40, 0, 40, 20, "");
                sample.SymbolText = Label("SymbolText", cell.transform, 0, 0, 40, 20, "");
                return cell;
            }

            private static void BuildPrefabs()
            {
                // In Unity, prefabs are saved assets. Here each one is a GameObject built in code,
                // with its children placed by Place, Img and Label, and then handed to the editor.
                GameObject note = Prefab("P_Note", typeof(CanvasGroup), typeof(NoteSelf));
                Place(note, 0, 0, 100, 20);
                note.GetComponent<NoteSelf>().Back = Img("Back", note.transform, 0, 0, 100, 20, Color.gray);
                Label("Text", note.transform, 2, 0, 200, 20, "");
                editor.P_Note = note;

                GameObject barIndex = Prefab("P_BarIndex", typeof(Image));
                Place(barIndex, 0, 0, 1, 20);
                Label("Text", barIndex.transform, 2, 0, 40, 20, "");
                editor.P_BarIndex = barIndex;

                GameObject bpm = Prefab("P_BPM", typeof(Image), typeof(BPM));
                Place(bpm, 0, 0, 50, 20);
                Label("Text", bpm.transform, 2, 0, 48, 20, "");
                editor.P_BPM = bpm;
                GameObject beat = Prefab("P_BEAT", typeof(Image), typeof(BEAT));
                Place(beat, 0, 0, 50, 20);
                Label("Text", beat.transform, 2, 0, 48, 20, "");
                editor.P_BEAT = beat;

                GameObject box = Prefab("P_TrackBox", typeof(TrackBox));
                Place(box, 0, 0, 100, 80);
                box.GetComponent<TrackBox>().Side = Node("Side", box.transform, 0, 0, 0, 0);
                editor.P_TrackBox = box;

                editor.P_TrackPanel = TrackPanelPrefab();
            }

            /// <summary>
            /// A track's header: colour bar, head, name, gain and pan sliders with their labels,
            /// the three in-place inputs (shown on double click), mute and solo. The listeners are
            /// bound to the panel so that each copy calls its own.
            /// </summary>
            private static GameObject TrackPanelPrefab()
            {
                GameObject root = Prefab("P_TrackPanel", typeof(Image), typeof(TrackPanel));
                Place(root, 0, 0, 300, 80);
                TrackPanel panel = root.GetComponent<TrackPanel>();
                panel.Self = root.GetComponent<Image>();
                panel.Self.color = new Color(0.95f, 0.95f, 0.95f);
                panel.Back = Img("Back", root.transform, 0, 1, 8, 78, Color.gray);
                panel.Head = Img("Head", root.transform, 12, 34, 40, 40, Color.white);
                panel.TrackName = Label("TrackName", root.transform, 58, 54, 160, 22, "");
                panel.NameInput = Field("NameInput", root.transform, 58, 54, 160, 22, false);
                panel.NameInput.onEndEdit.AddPersistentListener(Bind<TrackPanel, string>(panel, NameInputEnd));
                panel.GainSlider = SliderBox("GainSlider", root.transform, 58, 30, 120, 16, -600, 120, true, 0);
                panel.GainSlider.onValueChanged.AddPersistentListener(Bind<TrackPanel, float>(panel, GainSliderChange));
                panel.GainFill = Img("Fill", panel.GainSlider.transform, 0, 0, 120, 16, Color.gray);
                panel.GainText = Label("GainText", root.transform, 185, 30, 50, 16, "0");
                panel.GainInput = Field("GainInput", root.transform, 185, 30, 50, 16, false);
                panel.GainInput.onEndEdit.AddPersistentListener(Bind<TrackPanel, string>(panel, GainInputEnd));
                panel.PanSlider = SliderBox("PanSlider", root.transform, 58, 8, 120, 16, -100, 100, true, 0);
                panel.PanSlider.onValueChanged.AddPersistentListener(Bind<TrackPanel, float>(panel, PanSliderChange));
                panel.PanText = Label("PanText", root.transform, 185, 8, 50, 16, "0");
                panel.PanInput = Field("PanInput", root.transform, 185, 8, 50, 16, false);
                panel.PanInput.onEndEdit.AddPersistentListener(Bind<TrackPanel, string>(panel, PanInputEnd));
                panel.Mute = ToggleBox("Mute", root.transform, 240, 54, 25, 20, "M", false);
                panel.Solo = ToggleBox("Solo", root.transform, 270, 54, 25, 20, "S", false);
                return root;
            }

            // Listeners of the panel prefab: the event's argument is dropped, and the panel is the
            // delegate's target, so a copy of the prefab calls its own panel.
            private static void NameInputEnd(TrackPanel panel, string text) => panel.OnNameInputEnd();
            private static void GainInputEnd(TrackPanel panel, string text) => panel.OnGainInputEnd();
            private static void PanInputEnd(TrackPanel panel, string text) => panel.OnPanInputEnd();
            private static void GainSliderChange(TrackPanel panel, float value) => panel.OnGainSliderChange();
            private static void PanSliderChange(TrackPanel panel, float value) => panel.OnPanSliderChange();

            // ---- building blocks ----

            private static GameObject Node(string name, Transform parent, float x, float y, float w, float h, float pivotX = 0, float pivotY = 0) => Place(Ui(name, parent), x, y, w, h, pivotX, pivotY);

            private static Image Img(string name, Transform parent, float x, float y, float w, float h, Color color, float pivotX = 0, float pivotY = 0)
            {
                Image image = Node(name, parent, x, y, w, h, pivotX, pivotY).AddComponent<Image>();
                image.color = color;
                return image;
            }

            private static Text Label(string name, Transform parent, float x, float y, float w, float h, string text)
            {
                Text label = Node(name, parent, x, y, w, h).AddComponent<Text>();
                label.text = text;
                label.color = new Color(0.1f, 0.1f, 0.1f);
                return label;
            }

            private static InputField Field(string name, Transform parent, float x, float y, float w, float h, bool active)
            {
                Image back = Img(name, parent, x, y, w, h, Color.white);
                InputField field = back.gameObject.AddComponent<InputField>();
                field.textComponent = Label("Text", back.transform, 2, 0, w - 4, h, "");
                back.gameObject.SetActive(active);
                return field;
            }

            private static Toggle ToggleBox(string name, Transform parent, float x, float y, float w, float h, string label, bool on)
            {
                Image back = Img(name, parent, x, y, w, h, new Color(0.9f, 0.9f, 0.9f));
                Toggle toggle = back.gameObject.AddComponent<Toggle>();
                toggle.isOn = on;
                Label("Text", back.transform, 2, 0, w - 4, h, label);
                return toggle;
            }

            private static Slider SliderBox(string name, Transform parent, float x, float y, float w, float h, float min, float max, bool whole, float value)
            {
                Slider slider = Node(name, parent, x, y, w, h).AddComponent<Slider>();
                slider.minValue = min;
                slider.maxValue = max;
                slider.wholeNumbers = whole;
                slider.value = value;
                return slider;
            }

            private static Dropdown DropdownBox(string name, Transform parent, float x, float y, float w, float h)
            {
                Image back = Img(name, parent, x, y, w, h, Color.white);
                Dropdown dropdown = back.gameObject.AddComponent<Dropdown>();
                dropdown.captionText = Label("Label", back.transform, 2, 0, w - 4, h, "");
                return dropdown;
            }

            private static UButton PushButton(string name, Transform parent, float x, float y, float w, float h, string label)
            {
                Image back = Img(name, parent, x, y, w, h, new Color(0.85f, 0.85f, 0.85f));
                Label("Text", back.transform, 2, 0, w - 4, h, label);
                return back.gameObject.AddComponent<UButton>();
            }
        }
    }
}
