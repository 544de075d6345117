/*
 * Lets a user place five time markers on the WAV sample named by each entry of a chosen VSDXMF
 * list, draw per-sample frequency curves, and write the results back to disk. Awake wires this
 * component into other classes' static fields and calls LoadVSDXMF. LoadVSDXMF builds the symbol
 * and wave-file lists and calls ChangeEditSymbol, which loads a wave through the EditWave setter
 * and turns the entry's millisecond markers into sample indices. Each marker RectTransform keeps
 * its sample index in localScale.z and its pixel position (index × ScaleX) in anchoredPosition,
 * and ChangeScaleX rebuilds the positions from the indices. Update handles shortcuts, scroll zoom
 * and playback, and Tab or Return converts the markers back to milliseconds and saves.
 */
using System.Collections.Generic;
using System.IO;
using UnityEngine;
using UnityEngine.Networking;
using UnityEngine.EventSystems;
using UnityEngine.UI;
using System;
using System.Collections;

namespace BrabeVia
{
    /// <summary>
    /// Receives pointer events for the wave area and also serves as the IWaveSearchTool and IInput
    /// that Awake hands to WaveName and OnInput.
    /// </summary>
    public class VSDXTool : MonoBehaviour, IPointerDownHandler, IPointerUpHandler, IDragHandler, IWaveSearchTool, IInput
    {
        /// <summary>
        /// Static and shared through IsInput; while it is true, Update skips the whole keyboard and
        /// Alt-mouse shortcut block, but scrolling and search still run.
        /// </summary>
        public static bool isInput = false;

        public InputField SymbolSearch;
        /// <summary>
        /// Set by OnSymbolSearchEnd and consumed by the next Update, which jumps to the symbol
        /// whose text matches exactly and then clears it.
        /// </summary>
        private bool EnterOnSearch = false;
        /// <summary>
        /// Each is raised to the scroll delta, so one notch up multiplies the scale by 1.2 and one
        /// notch down divides it by 1.2.
        /// </summary>
        private const float ChangeScaleXSensitivity = 1.2f; private const float ChangeScaleYSensitivity = 1.2f; private const float ChangeFirScaleYSensitivity = 1.2f;
        /// <summary>
        /// Integer division gives 128 pixels per Ctrl-scroll notch; Update divides this by
        /// InterfaceW to turn it into a scrollbar fraction.
        /// </summary>
        private const float ChangeViewAreaXSensitivity = 512 / 4;
        /// <summary>
        /// Upper clamp for FirScaleY; the lower clamp in its setter is 1.
        /// </summary>
        private const float MaxFirScaleY = 40f;
        /// <summary>
        /// Static and rebuilt by LoadVSDXMF; SymbolIndex indexes this list, not VSDXMFs, because
        /// entries that are filtered out get no Symbol.
        /// </summary>
        public static List<Symbol> Symbols = new List<Symbol>();
        public static int SymbolIndex = 0;
        public GameObject P_Symbol;
        public GameObject P_Pitch;
        /// <summary>
        /// Backing field for EditWave. Awake assigns it directly with an empty 44100 Hz stream, so
        /// the setter's first sample-rate comparison has a value to read.
        /// </summary>
        private MonoStream editWave;
        public Texture2D StretchCursor;
        public Texture2D DefaultCursor;
        public Transform WaveFilesContent;
        public RectTransform ViewArea;
        public RectTransform WaveInterface;
        public RectTransform FirInterface;
        public RectTransform Interface;
        public RectTransform WavePart;
        public WaveRenderer FrequencyCurve;
        public WaveRenderer ZEndCurve;
        public Scrollbar ScrollH;
        public Text SymbolText;
        public Text SymbolFileName;
        public AudioSource Audio;
        [SerializeField]
        private HorizontalMove Move;
        [SerializeField]
        private Text FrequencyScale;
        [SerializeField]
        private Text AverageFrequency;
        [SerializeField]
        private RectTransform AverageLine;
        /// <summary>
        /// Snapshots taken when DSP is assigned; ChangeFS and ChangeF add the horizontal mouse
        /// travel since then to downFS and downf.
        /// </summary>
        private int downFS; float downf; float dsp;
        public Vector2 WindowSize;
        /// <summary>
        /// Vertical pixels per UnitFrequency step in the spectrum pane, kept in 1..40 by FirScaleY.
        /// </summary>
        private float firScaleY = 1f;
        /// <summary>
        /// Upper zoom limits; the lower limits minScaleX and minScaleY are computed from the window
        /// and the wave.
        /// </summary>
        float maxScaleX = 20; float maxScaleY = 2;
        public Color MaxColor;
        public Color MiddleColor;
        [Range(0, 1)] public float MiddleRatio;
        public Color MinColor;
        /// <summary>
        /// Sample count of the loaded wave before padding; every marker setter clamps to 0..ed, so
        /// markers never land in the zero padding.
        /// </summary>
        int ed;
        /// <summary>
        /// Loaded per symbol in the EditWave setter; OnDrag edits its Frequency and ZEnd lists, and
        /// Tab or Return saves it.
        /// </summary>
        Fir FirTexture;
        /// <summary>
        /// The texture behind FirImage's sprite; both are destroyed before a new pair is created.
        /// </summary>
        Texture2D FirSpriteTexture;
        /// <summary>
        /// The whole list as read from disk, including entries with no Symbol object; WriteVSDXMF
        /// writes all of it back.
        /// </summary>
        static List<VSDXMF> VSDXMFs;
        string VSDXMFPath;
        [SerializeField]
        private Image FirImage;
        /// <summary>
        /// Frequency step of one spectrum row, SamplesPerSec / 1024; at 44100 Hz it is about 43.07
        /// Hz.
        /// </summary>
        private float UnitFrequency;
        public static string FolderPath;
        /// <summary>
        /// ScaleX is pixels per sample horizontally and ScaleY the vertical wave scale;
        /// ShowPitchIndex is the highlighted pitch label.
        /// </summary>
        float ScaleX; float ScaleY; float minScaleX; float minScaleY; int ShowPitchIndex;
        /// <summary>
        /// One label per Pitch enum value, indexed by the enum's integer value.
        /// </summary>
        List<GameObject> Pitchs = new List<GameObject>();
        /// <summary>
        /// Full paths of the .wav files beside the loaded list; OnEndSearch accepts a typed name
        /// only if it is here.
        /// </summary>
        List<string> WaveFiles = new List<string>();
        /// <summary>
        /// DragOffset is the gap between the pointer and a marker's position at drag start, so the
        /// marker does not jump under the pointer.
        /// </summary>
        int WaveIndex; float DragOffset;
        /// <summary>
        /// The five markers; the setters below keep CP ≤ PP, Overlap ≤ PP and PP ≤ SP ≤ EP by
        /// pushing or pulling neighbours.
        /// </summary>
        public RectTransform CP; public RectTransform PP; public RectTransform SP;
        public RectTransform EP; public RectTransform Overlap;
        public RectTransform TimeCursor;
        public RectTransform EndCursor;
        /// <summary>
        /// Minimum vertical gap in pixels between two visible pitch labels.
        /// </summary>
        float PitchIndexGap = 15;
        /// <summary>
        /// Start point of the current curve stroke; OnDrag moves it to the pointer after each step,
        /// so a stroke is drawn segment by segment.
        /// </summary>
        float DownIndex; float DownY;
        public RectTransform Left; public RectTransform Right;
        public RectTransform Lerp;
        public RectTransform LeftSide;
        public RectTransform RightSide;
        /// <summary>
        /// Pointer X and scrollbar value at button press, used for middle-button panning.
        /// </summary>
        float DownX; float DownValue;
        public Color HighlightPitchColor;
        string WavePath;
        public GameObject P_WaveName;
        public GameObject WaveList;
        public Transform WaveContent;
        public InputField Search;
        List<WaveName> WaveNameOptions = new List<WaveName>();
        /// <summary>
        /// Sample offset where playback last started; OnPlay reuses it when the time cursor is at
        /// or past the end cursor.
        /// </summary>
        int lastPlay;
        /// <summary>
        /// Set when a left press paused playback, so the matching release restarts it.
        /// </summary>
        bool IsPlayingPause;
        /// <summary>
        /// Audio.isPlaying as of the previous Update.
        /// </summary>
        bool LastIsPlaying;
        #region 搜索
        public InputField SearchInput
        {
            get => Search;
        }
        public GameObject WaveListGameObject
        {
            get => WaveList;
        }
        /// <summary>
        /// Filters the wave-name options by case-sensitive substring; empty text shows every
        /// option.
        /// </summary>
        public void OnSearchValueChange()
        {
            if (Search.text == "")
            {
                foreach (var item in WaveNameOptions)
                {
                    item.gameObject.SetActive(true);
                }
            }
            else
            {
                foreach (var item in WaveNameOptions)
                {
                    if (item.Text.Contains(Search.text))
                        item.gameObject.SetActive(true);
                    else
                        item.gameObject.SetActive(false);
                }
            }
        }
        /// <summary>
        /// Accepts only a name that, joined to FolderPath, equals one of the listed full paths. The
        /// entry's FileName changes in memory only; it reaches disk on the next Tab or Return.
        /// </summary>
        public void OnEndSearch()
        {
            Search.gameObject.SetActive(false);
            if (WaveFiles.Contains(Path.Combine(FolderPath, Search.text)))
            {
                // Picking the file already in use leaves the wave and markers untouched.
                if (Symbols[SymbolIndex].VSDXMF.FileName != Search.text)
                {
                    Symbols[SymbolIndex].VSDXMF.FileName = Search.text;
                    string path = Symbols[SymbolIndex].VSDXMF.FileName;
                    SymbolFileName.text = path;
                    WavePath = FolderPath + "\\" + path;
                    EditWave = MonoStream.ReadWAV(WavePath);
                    // A new file starts with every marker at sample 0, not at the entry's saved
                    // values.
                    CPIndex = 0;
                    PPIndex = 0;
                    SPIndex = 0;
                    EPIndex = 0;
                    OverlapIndex = 0;
                    // Puts the end cursor at screen X equal to the view width, then stores the
                    // sample index under it so later rescaling keeps it.
                    EndCursor.position = new Vector2(ViewWindowW, EndCursor.position.y);
                    EndCursor.localScale = new Vector3(1, 1, EndCursor.anchoredPosition.x / ScaleX);
                    // Clamped to 0..ed so playback never starts outside the wave.
                    lastPlay = VSMath.LimitRange((int)MouseX2Index(TimeCursor.position.x), 0, ed);
                }
            }
        }
        /// <summary>
        /// Pre-fills the box with the current file name and focuses it; Update then shows the wave
        /// list because the box has focus.
        /// </summary>
        public void ShowWaveSearch()
        {
            Search.text = Symbols[SymbolIndex].VSDXMF.FileName;
            Search.gameObject.SetActive(true);
            Search.ActivateInputField();
        }
        #endregion
        #region 统一鼠标
        /// <summary>
        /// Same filter as OnSearchValueChange, matched against each entry's Symbol text.
        /// </summary>
        public void OnSymbolSearchValueChange()
        {
            if (SymbolSearch.text == "")
            {
                foreach (var item in Symbols)
                {
                    item.gameObject.SetActive(true);
                }
            }
            else
            {
                foreach (var item in Symbols)
                {
                    if (item.VSDXMF.Symbol.Contains(SymbolSearch.text))
                        item.gameObject.SetActive(true);
                    else
                        item.gameObject.SetActive(false);
                }
            }
        }

        /// <summary>
        /// Counts as a submit only if Return went down this frame, so leaving the box by clicking
        /// elsewhere selects nothing; the switch happens in Update.
        /// </summary>
        public void OnSymbolSearchEnd()
        {
            if(Input.GetKeyDown(KeyCode.Return))
            {
                EnterOnSearch = true;
            }
        }

        public void SetStretchCursor()
        {
            // Software cursor with its hotspot 10 pixels in from the top-left corner.
            Cursor.SetCursor(StretchCursor, new Vector2(10, 10), CursorMode.ForceSoftware);
        }
        public void SetDefaultCursor()
        {
            // Leaves the stretch cursor while any mouse button is down, so a drag that leaves the
            // handle keeps it.
            if (!Input.GetMouseButton(0) && !Input.GetMouseButton(1) && !Input.GetMouseButton(2))
                Cursor.SetCursor(DefaultCursor, Vector2.zero, CursorMode.ForceSoftware);
        }
        #endregion
        #region 频谱
        /// <summary>
        /// The setter ignores the assigned value: it records the current pointer X and the current
        /// FS and f as the start of a drag.
        /// </summary>
        public float DSP { get => dsp; set { dsp = Input.mousePosition.x; downFS = FS; downf = f; } }
        /// <summary>
        /// Stored as the text of FrequencyScale, so reading it parses that text; the setter clamps
        /// to at least 1.
        /// </summary>
        private int FS
        {
            get => Convert.ToInt32(FrequencyScale.text);
            set
            {
                FrequencyScale.text = Math.Max(1, value).ToString();
                // Average-line height: with f = 441, FS = 1, FirScaleY = 1 and UnitFrequency ≈
                // 43.07, it is 441/43.07 − 1 ≈ 9.24 pixels.
                AverageLine.anchoredPosition = new Vector2(0, f * FS * FirScaleY / UnitFrequency - FirScaleY);
                // X scale ScaleX × 512 treats each curve point as 512 samples; the X offset is the
                // first visible sample / 512. Only the frequency curve is multiplied by FS.
                FrequencyCurve.SetScaleAndOffset(new Vector2(ScaleX * 512f, FS * FirScaleY / UnitFrequency), new Vector2(-Interface.anchoredPosition.x / ScaleX / 512f, -FirScaleY));
                ZEndCurve.SetScaleAndOffset(new Vector2(ScaleX * 512f, FirScaleY / UnitFrequency), new Vector2(-Interface.anchoredPosition.x / ScaleX / 512f, -FirScaleY));
            }
        }

        /// <summary>
        /// Every 10 pixels of horizontal travel since DSP was set changes FS by 1; 35 pixels right
        /// gives +3.
        /// </summary>
        public void ChangeFS()
        {
            FS = downFS + (int)((Input.mousePosition.x - DSP) / 10);
        }

        /// <summary>
        /// Stored as AverageFrequency's text; the setter floors it at UnitFrequency and moves the
        /// average line.
        /// </summary>
        private float f
        {
            get => Convert.ToSingle(AverageFrequency.text);
            set
            {
                AverageFrequency.text = Math.Max(UnitFrequency, value).ToString();
                AverageLine.anchoredPosition = new Vector2(0, f * FS * FirScaleY / UnitFrequency - FirScaleY);
            }
        }
        public void ChangeF()
        {
            // One step per 10 pixels, each step UnitFrequency / 32 (about 1.35 Hz at 44100 Hz);
            // the int cast drops partial steps.
            f = downf + (int)((Input.mousePosition.x - DSP) / 10) * UnitFrequency / 32;
        }
        /// <summary>
        /// Recomputes the frequency curve from the wave samples around f, puts a 0 in front of the
        /// list, redraws both curves and resets f to the new average.
        /// </summary>
        public void ReFrequency()
        {
            FirTexture.Frequency = VSMath.GetFrequency(editWave.Data, f, SamplesPerSec);
            FirTexture.Frequency.Insert(0, 0);
            FrequencyCurve.SetValue(FirTexture.Frequency);
            ZEndCurve.SetValue(FirTexture.ZEnd);
            f = VSMath.Average(FirTexture.Frequency);
        }
        #endregion
        #region 键盘
        public bool Alt { get => Input.GetKey(KeyCode.LeftAlt) || Input.GetKey(KeyCode.RightAlt); }
        public bool Ctrl { get => Input.GetKey(KeyCode.LeftControl) || Input.GetKey(KeyCode.RightControl); }
        public bool Shift { get => Input.GetKey(KeyCode.LeftShift) || Input.GetKey(KeyCode.RightShift); }
        public bool IsInput { get => isInput; set => isInput = value; }
        #endregion

        /// <summary>
        /// Scrollbar value; assignment clamps to 0..1.
        /// </summary>
        float ViewAreaX { get => ScrollH.value; set => ScrollH.value = VSMath.LimitRange(value, 0, 1); }
        float ViewWindowW { get => ViewArea.rect.width; }
        float WaveInterfaceH { get => WaveInterface.rect.height; }
        float ViewWindowX { get => ViewArea.position.x; }
        /// <summary>
        /// Pixel width of the whole wave at the current zoom.
        /// </summary>
        float InterfaceW { get => EditWave.Length * ScaleX; }
        float InterfaceX { get => Interface.position.x; set => Interface.anchoredPosition = new Vector2(value, 0); }
        Vector2 Scale
        {
            get => new Vector2(ScaleX, ScaleY);
            set
            {
                ScaleX = value.x;
                ScaleY = value.y;
            }
        }
        /// <summary>
        /// Clamps to 1..40, rescales both curves and the average line, rebuilds the spectrum sprite
        /// at the new scale and repositions the pitch labels, whose heights depend on FirScaleY.
        /// </summary>
        float FirScaleY
        {
            get => firScaleY;
            set
            {
                firScaleY = VSMath.LimitRange(value, 1, MaxFirScaleY);
                FrequencyCurve.SetScaleAndOffset(new Vector2(ScaleX * 512f, FS * FirScaleY / UnitFrequency), new Vector2(-Interface.anchoredPosition.x / ScaleX / 512f, -FirScaleY));
                ZEndCurve.SetScaleAndOffset(new Vector2(ScaleX * 512f, FirScaleY / UnitFrequency), new Vector2(-Interface.anchoredPosition.x / ScaleX / 512f, -FirScaleY));
                AverageLine.anchoredPosition = new Vector2(0, f * FS * FirScaleY / UnitFrequency - FirScaleY);
                if (FirSpriteTexture != null)
                {
                    Destroy(FirImage.sprite);
                    Destroy(FirSpriteTexture);
                }
                Texture2D texture = FirSpriteTexture = FirTexture.Color2Texture(FirScaleY);
                FirImage.sprite = Sprite.Create(texture, new Rect(0, 0, texture.width, texture.height), Vector2.zero);
                ChangeShowPitchIndex(ShowPitchIndex);
            }
        }
        /// <summary>
        /// Loads a wave into every view. Data is padded with zeros to a multiple of 512 so the
        /// 512-sample curve points cover it; 1000 samples become 1024 while ed stays 1000.
        /// </summary>
        MonoStream EditWave
        {
            get => editWave;
            set
            {
                // The math helpers, the unit frequency and the pitch label positions are redone only
                // when the sample rate changes. Loading a file at the same rate skips this work.
                if (editWave.SamplesPerSec != value.SamplesPerSec)
                {
                    VSMath.Init(value.SamplesPerSec);
                    UnitFrequency = value.SamplesPerSec / 1024f;
                    ShowPitch();
                }
                ed = value.Length;
                while (value.Data.Count % 512 != 0)
                    value.Data.Add(0);
                editWave = value;
                WavePart.GetComponent<WaveRenderer>().SetValue(editWave.Data);
                ShowWave();
                // Read by SymbolIndex, so callers must update SymbolIndex before assigning
                // EditWave.
                FirTexture = Fir.Read(SymbolIndex);
                FrequencyCurve.SetValue(FirTexture.Frequency);
                ZEndCurve.SetValue(FirTexture.ZEnd);
                if (FirSpriteTexture != null)
                {
                    Destroy(FirImage.sprite);
                    Destroy(FirSpriteTexture);
                }
                Texture2D texture = FirSpriteTexture = FirTexture.Color2Texture(FirScaleY);
                FirImage.sprite = Sprite.Create(texture, new Rect(0, 0, texture.width, texture.height), Vector2.zero);
                // Seeds the average from the loaded curve.
                f = VSMath.Average(FirTexture.Frequency);
            }
        }
        int SamplesPerSec { get => EditWave.SamplesPerSec; }

        #region CP
        /// <summary>
        /// Called at drag start on a marker handle.
        /// </summary>
        public void BeginDrag(RectTransform down)
        {
            DragOffset = Input.mousePosition.x - down.position.x;
        }
        /// <summary>
        /// The setter clamps to 0..ed, pushes PP up if CP passes it (which can in turn push SP and
        /// EP), and resizes the Left and Lerp spans.
        /// </summary>
        public float CPIndex
        {
            get => CP.localScale.z;
            set
            {
                CP.anchoredPosition = new Vector2(VSMath.LimitRange(value, 0, ed) * ScaleX, 0);
                CP.localScale = new Vector3(1, 1, VSMath.LimitRange(value, 0, ed));
                // Compares the clamped values just stored, not the raw input.
                if (CPIndex > PPIndex)
                    PPIndex = CPIndex;
                Left.sizeDelta = new Vector2(CPIndex * ScaleX, 0);
                Lerp.anchoredPosition = new Vector2(CPIndex * ScaleX, 0);
                Lerp.sizeDelta = new Vector2((OverlapIndex - CPIndex) * ScaleX, 0);
            }
        }
        /// <summary>
        /// With Ctrl the whole group moves by the same offset. Moving right, EP goes first and CP
        /// last; with CP = 10, PP = 50 and +100, moving CP first would push PP to 110 and PP's own
        /// +100 would take it to 210.
        /// </summary>
        public void MoveCP()
        {
            if (Ctrl)
            {
                float offset = MouseX2Index(Input.mousePosition.x - DragOffset) - CPIndex;
                if (offset > 0)
                {
                    EPIndex += offset;
                    SPIndex += offset;
                    PPIndex += offset;
                    CPIndex += offset;
                    OverlapIndex += offset;
                }
                else
                {
                    // Moving left reverses the order for the same reason: the front markers move
                    // before the rear ones can pull them. A marker that hits 0 or ed stops there
                    // while the others keep moving.
                    OverlapIndex += offset;
                    CPIndex += offset;
                    PPIndex += offset;
                    SPIndex += offset;
                    EPIndex += offset;
                }

            }
            else
            {
                // Without Ctrl only this marker moves; subtracting DragOffset keeps the grab point
                // under the pointer.
                CPIndex = MouseX2Index(Input.mousePosition.x - DragOffset);
            }
        }
        #endregion
        #region PP
        /// <summary>
        /// The setter pulls CP and Overlap down to PP and pushes SP up to PP.
        /// </summary>
        public float PPIndex
        {
            get => PP.localScale.z;
            set
            {
                PP.anchoredPosition = new Vector2(VSMath.LimitRange(value, 0, ed) * ScaleX, 0);
                PP.localScale = new Vector3(1, 1, VSMath.LimitRange(value, 0, ed));
                if (CPIndex > PPIndex)
                    CPIndex = PPIndex;
                if (OverlapIndex > PPIndex)
                    OverlapIndex = PPIndex;
                if (PPIndex > SPIndex)
                    SPIndex = PPIndex;
            }
        }
        /// <summary>
        /// Same grouped or single move as MoveCP, measured from PP.
        /// </summary>
        public void MovePP()
        {
            if (Ctrl)
            {
                float offset = MouseX2Index(Input.mousePosition.x - DragOffset) - PPIndex;
                if (offset > 0)
                {
                    EPIndex += offset;
                    SPIndex += offset;
                    PPIndex += offset;
                    CPIndex += offset;
                    OverlapIndex += offset;
                }
                else
                {
                    OverlapIndex += offset;
                    CPIndex += offset;
                    PPIndex += offset;
                    SPIndex += offset;
                    EPIndex += offset;
                }
            }
            else
                PPIndex = MouseX2Index(Input.mousePosition.x - DragOffset);
        }
        #endregion
        #region SP
        /// <summary>
        /// The setter pulls PP down to SP and pushes EP up to SP.
        /// </summary>
        public float SPIndex
        {
            get => SP.localScale.z;
            set
            {
                SP.anchoredPosition = new Vector2(VSMath.LimitRange(value, 0, ed) * ScaleX, 0);
                SP.localScale = new Vector3(1, 1, VSMath.LimitRange(value, 0, ed));
                if (PPIndex > SPIndex)
                    PPIndex = SPIndex;
                if (SPIndex > EPIndex)
                    EPIndex = SPIndex;
            }
        }
        /// <summary>
        /// Same grouped or single move as MoveCP, measured from SP.
        /// </summary>
        public void MoveSP()
        {
            if (Ctrl)
            {
                float offset = MouseX2Index(Input.mousePosition.x - DragOffset) - SPIndex;
                if (offset > 0)
                {
                    EPIndex += offset;
                    SPIndex += offset;
                    PPIndex += offset;
                    CPIndex += offset;
                    OverlapIndex += offset;
                }
                else
                {
                    OverlapIndex += offset;
                    CPIndex += offset;
                    PPIndex += offset;
                    SPIndex += offset;
                    EPIndex += offset;
                }
            }
            else
                SPIndex = MouseX2Index(Input.mousePosition.x - DragOffset);
        }
        #endregion
        #region EP
        /// <summary>
        /// The setter pulls SP down to EP; the Right span runs from EP to the end of the padded
        /// data.
        /// </summary>
        public float EPIndex
        {
            get => EP.localScale.z;
            set
            {
                EP.anchoredPosition = new Vector2(VSMath.LimitRange(value, 0, ed) * ScaleX, 0);
                EP.localScale = new Vector3(1, 1, VSMath.LimitRange(value, 0, ed));
                if (EPIndex < SPIndex)
                    SPIndex = EPIndex;
                // Uses Data.Count, which includes padding, so the span also covers the padded
                // tail.
                Right.sizeDelta = new Vector2((editWave.Data.Count - EPIndex) * ScaleX, 0);
            }
        }
        /// <summary>
        /// Same grouped or single move as MoveCP, measured from EP.
        /// </summary>
        public void MoveEP()
        {
            if (Ctrl)
            {
                float offset = MouseX2Index(Input.mousePosition.x - DragOffset) - EPIndex;
                if (offset > 0)
                {
                    EPIndex += offset;
                    SPIndex += offset;
                    PPIndex += offset;
                    CPIndex += offset;
                    OverlapIndex += offset;
                }
                else
                {
                    OverlapIndex += offset;
                    CPIndex += offset;
                    PPIndex += offset;
                    SPIndex += offset;
                    EPIndex += offset;
                }
            }
            else
                EPIndex = MouseX2Index(Input.mousePosition.x - DragOffset);
        }
        #endregion
        #region Overlap
        /// <summary>
        /// The setter pushes PP up to Overlap; the Lerp span runs from CP to Overlap.
        /// </summary>
        public float OverlapIndex
        {
            get => Overlap.localScale.z;
            set
            {
                Overlap.anchoredPosition = new Vector2(VSMath.LimitRange(value, 0, ed) * ScaleX, 0);
                Overlap.localScale = new Vector3(1, 1, VSMath.LimitRange(value, 0, ed));
                if (OverlapIndex > PPIndex)
                    PPIndex = OverlapIndex;
                Lerp.anchoredPosition = new Vector2(CPIndex * ScaleX, 0);
                Lerp.sizeDelta = new Vector2((OverlapIndex - CPIndex) * ScaleX, 0);
            }
        }
        /// <summary>
        /// Same grouped or single move as MoveCP, measured from Overlap.
        /// </summary>
        public void MoveOverlap()
        {
            if (Ctrl)
            {
                float offset = MouseX2Index(Input.mousePosition.x - DragOffset) - OverlapIndex;
                if (offset > 0)
                {
                    EPIndex += offset;
                    SPIndex += offset;
                    PPIndex += offset;
                    CPIndex += offset;
                    OverlapIndex += offset;
                }
                else
                {
                    OverlapIndex += offset;
                    CPIndex += offset;
                    PPIndex += offset;
                    SPIndex += offset;
                    EPIndex += offset;
                }
            }
            else
                OverlapIndex = MouseX2Index(Input.mousePosition.x - DragOffset);
        }
        #endregion

        /// <summary>
        /// Places the cursor at the pointer in screen space, then stores the sample index from its
        /// anchored X; this index is not clamped.
        /// </summary>
        public void ChangeTimeCursor()
        {
            TimeCursor.position = new Vector2(Input.mousePosition.x, TimeCursor.position.y);
            TimeCursor.localScale = new Vector3(1, 1, TimeCursor.anchoredPosition.x / ScaleX);
        }
        public void ChangeEndCursor()
        {
            EndCursor.position = new Vector2(Input.mousePosition.x, EndCursor.position.y);
            EndCursor.localScale = new Vector3(1, 1, EndCursor.anchoredPosition.x / ScaleX);
        }

        #region 主要逻辑
        /// <summary>
        /// Falls back to 44100 Hz until a file is loaded; if the first picker is cancelled,
        /// Application.Quit is called.
        /// </summary>
        private void Awake()
        {
            Cursor.SetCursor(DefaultCursor, Vector2.zero, CursorMode.ForceSoftware);
            HorizontalMove.VSDXTool = this;
            Symbol.VSDXTool = this;
            Fir.VSDXTool = this;
            WaveName.WaveSearchTool = this;
            OnInput.Input = this;
            VSMath.Init(44100);
            UnitFrequency = 44100f / 1024f;
            editWave = new MonoStream(44100, 16, new List<float>());
            if (!LoadVSDXMF())
                Application.Quit();
            ShowPitch();
        }
        #endregion
        void Start()
        {

        }
        #region 鼠标点击/拖动
        /// <summary>
        /// Records the press point for every button. A left press during playback seeks to the
        /// pointer, pauses and flags the release to resume.
        /// </summary>
        public void OnPointerDown(PointerEventData eventData)
        {
            DownIndex = MouseX2Index(Input.mousePosition.x);
            DownY = Input.mousePosition.y;
            DownX = Input.mousePosition.x;
            DownValue = ViewAreaX;
            if (eventData.button == PointerEventData.InputButton.Left)
            {
                ChangeTimeCursor();
                if (LastIsPlaying)
                {
                    Audio.timeSamples = (int)MouseX2Index(TimeCursor.position.x);
                    Pause();
                    IsPlayingPause = true;
                }
            }
            if (eventData.button == PointerEventData.InputButton.Right)
            {
                ChangeEndCursor();
            }
        }
        /// <summary>
        /// Play reloads the clip and starts from the time cursor, which the press just moved.
        /// </summary>
        public void OnPointerUp(PointerEventData eventData)
        {
            if (IsPlayingPause)
            {
                if (eventData.button == PointerEventData.InputButton.Left)
                {

                    IsPlayingPause = false;
                    Play();
                }
            }
        }
        /// <summary>
        /// Left drag with F held draws the frequency curve, with Z held the ZEnd curve, and
        /// otherwise scrubs the time cursor; right drag moves the end cursor and middle drag pans.
        /// </summary>
        public void OnDrag(PointerEventData eventData)
        {
            if (eventData.button == PointerEventData.InputButton.Left)
            {
                if (Input.GetKey(KeyCode.F))
                {
                    float index = MouseX2Index(Input.mousePosition.x);
                    float mouseY = Input.mousePosition.y;
                    if (index != DownIndex)
                    {
                        float min; float max; float ed; float st;
                        if (DownIndex < index)
                        {
                            // Sample index / 1024 × 2 is the curve point index (512 samples per
                            // point); sample 2048 maps to point 4, clamped to the list.
                            min = VSMath.LimitRange(DownIndex / 1024f * 2, 0, FirTexture.Frequency.Count - 1);
                            max = VSMath.LimitRange(index / 1024f * 2, 0, FirTexture.Frequency.Count - 1);
                            // In both branches ed holds the Y at the min end and st the Y at the
                            // max end, so the interpolation follows the stroke's direction.
                            ed = DownY;
                            st = mouseY;
                        }
                        else
                        {
                            max = VSMath.LimitRange(DownIndex / 1024f * 2, 0, FirTexture.Frequency.Count - 1);
                            min = VSMath.LimitRange(index / 1024f * 2, 0, FirTexture.Frequency.Count - 1);
                            st = DownY;
                            ed = mouseY;
                        }
                        float dMax = max - min;
                        // Converts each Y with ((Y − 20) / firScaleY + 1) × UnitFrequency / FS,
                        // clamped to UnitFrequency..Nyquist; Y = 120, scale 1, FS 1 at 44100 Hz
                        // gives 101 × 43.07 ≈ 4350 Hz.
                        for (int i = (int)Mathf.Ceil(min); i <= max; i++)
                            FirTexture.Frequency[i] = VSMath.LimitRange((((dMax == 0 ? ed : VSMath.LineLerp(ed, st, (i - min) / dMax)) - 20f) / firScaleY + 1) * UnitFrequency / FS, UnitFrequency, SamplesPerSec / 2);
                        DownIndex = index;
                        DownY = mouseY;
                        FrequencyCurve.SetValue(FirTexture.Frequency);
                        // Keeps the average line in step with the edit.
                        f = VSMath.Average(FirTexture.Frequency);
                    }
                }
                else if (Input.GetKey(KeyCode.Z))
                {
                    float index = MouseX2Index(Input.mousePosition.x);
                    float mouseY = Input.mousePosition.y;
                    // A pointer still over the same sample adds no segment.
                    if (index != DownIndex)
                    {
                        float min; float max; float ed; float st;
                        if (DownIndex < index)
                        {
                            min = VSMath.LimitRange(DownIndex / 1024f * 2, 0, FirTexture.Frequency.Count - 1);
                            max = VSMath.LimitRange(index / 1024f * 2, 0, FirTexture.Frequency.Count - 1);
                            ed = DownY;
                            st = mouseY;
                        }
                        else
                        {
                            max = VSMath.LimitRange(DownIndex / 1024f * 2, 0, FirTexture.Frequency.Count - 1);
                            min = VSMath.LimitRange(index / 1024f * 2, 0, FirTexture.Frequency.Count - 1);
                            st = DownY;
                            ed = mouseY;
                        }
                        float dMax = max - min;
                        for (int i = (int)Mathf.Ceil(min); i <= max; i++)
                            FirTexture.ZEnd[i] = VSMath.LimitRange((((dMax == 0 ? ed : VSMath.LineLerp(ed, st, (i - min) / dMax)) - 20f) / firScaleY + 1) * UnitFrequency, 0, SamplesPerSec / 2);
                        DownIndex = index;
                        DownY = mouseY;
                        ZEndCurve.SetValue(FirTexture.ZEnd);
                    }
                }
                else
                    ChangeTimeCursor();
            }
            if (eventData.button == PointerEventData.InputButton.Right)
            {
                ChangeEndCursor();
            }
            if (eventData.button == PointerEventData.InputButton.Middle)
            {
                // Dragging right scrolls left; with InterfaceW = 10000, 500 pixels of travel
                // lowers the value by 0.05.
                ViewAreaX = DownValue - (Input.mousePosition.x - DownX) / InterfaceW;
            }
        }
        #endregion
        #region 主循环与快捷键
        /// <summary>
        /// Runs resize checks, shortcuts (unless isInput), deferred symbol search, scroll zoom and
        /// the playback cursor, in that order.
        /// </summary>
        void Update()
        {
            if (Search.isFocused && !WaveList.activeSelf)//搜索框激活
            {
                WaveList.SetActive(true);
            }
            // Compares with the size stored last frame, so each change of width or height
            // recomputes the minimum zoom once.
            if (WindowSize.x != Screen.width)
                OnEditWidthChange();
            if (WindowSize.y != Screen.height)
                OnWaveHeightChange();
            WindowSize.x = Screen.width;
            WindowSize.y = Screen.height;
            if (!isInput)
            {
                #region 按键
                if (Input.GetKeyDown(KeyCode.N) && Ctrl)
                {
                    LoadVSDXMF();
                }
                if (Input.GetKeyDown(KeyCode.Space))
                {
                    if (Audio.isPlaying)
                        Pause();
                    else
                        Play();
                }
                // Saves the markers into the current entry, writes the whole list and the curve
                // data, then moves to the next symbol (wrapping to the first) or, with Ctrl, to
                // the previous one (stopping at the first).
                if (Input.GetKeyDown(KeyCode.Tab))
                {
                    float cpMS = Index2MS(CPIndex);
                    float ppMS = Index2MS(PPIndex);
                    float spMS = Index2MS(SPIndex);
                    float epMS = Index2MS(EPIndex);
                    float overlapMS = Index2MS(OverlapIndex);
                    Symbols[SymbolIndex].VSDXMF.ReMarker(cpMS, ppMS, spMS, epMS, overlapMS);
                    VSDXMF.WriteVSDXMF(VSDXMFs, VSDXMFPath);
                    FirTexture.Save(WavePath);
                    if (Ctrl)
                    {
                        if (SymbolIndex != 0)
                            ChangeEditSymbol(Symbols[SymbolIndex - 1]);
                    }
                    else
                    {
                        if (SymbolIndex != Symbols.Count - 1)
                            ChangeEditSymbol(Symbols[SymbolIndex + 1]);
                        else
                            ChangeEditSymbol(Symbols[0]);
                    }
                }
                // Alt with a button held sets markers every frame: left sets CP and Overlap,
                // middle PP and SP, right EP.
                if (Input.GetMouseButton(0) && Alt)
                {
                    CPIndex = MouseX2Index(Input.mousePosition.x);
                    OverlapIndex = MouseX2Index(Input.mousePosition.x);
                }
                if (Input.GetMouseButton(2) && Alt)
                {
                    PPIndex = MouseX2Index(Input.mousePosition.x);
                    SPIndex = MouseX2Index(Input.mousePosition.x);
                }
                if (Input.GetMouseButton(1) && Alt)
                {
                    EPIndex = MouseX2Index(Input.mousePosition.x);
                }
                // Seeds the stroke start in the same way OnPointerDown does, for presses with
                // Shift held below Y = 512.
                if (Input.GetMouseButtonDown(0) && Shift && Input.mousePosition.y < 512)
                {
                    DownIndex = MouseX2Index(Input.mousePosition.x);
                    DownY = Input.mousePosition.y;
                }
                // Holding keys 1 to 5 pins CP, Overlap, PP, SP or EP to the pointer each frame.
                if (Input.GetKey(KeyCode.Alpha1))
                    CPIndex = MouseX2Index(Input.mousePosition.x);
                if (Input.GetKey(KeyCode.Alpha2))
                    OverlapIndex = MouseX2Index(Input.mousePosition.x);
                if (Input.GetKey(KeyCode.Alpha3))
                    PPIndex = MouseX2Index(Input.mousePosition.x);
                if (Input.GetKey(KeyCode.Alpha4))
                    SPIndex = MouseX2Index(Input.mousePosition.x);
                if (Input.GetKey(KeyCode.Alpha5))
                    EPIndex = MouseX2Index(Input.mousePosition.x);
                // Same save as Tab, without changing symbol.
                if (Input.GetKeyDown(KeyCode.Return))
                {
                    float cpMS = Index2MS(CPIndex);
                    float ppMS = Index2MS(PPIndex);
                    float spMS = Index2MS(SPIndex);
                    float epMS = Index2MS(EPIndex);
                    float overlapMS = Index2MS(OverlapIndex);
                    Symbols[SymbolIndex].VSDXMF.ReMarker(cpMS, ppMS, spMS, epMS, overlapMS);
                    VSDXMF.WriteVSDXMF(VSDXMFs, VSDXMFPath);
                    FirTexture.Save(WavePath);
                }
                #endregion
            }
            #region 搜索条
            // The first exact match wins; with no match nothing changes and the flag still clears.
            if(EnterOnSearch)
            {
                foreach (var item in Symbols)
                {
                    if (item.VSDXMF.Symbol == SymbolSearch.text)
                    {
                        ChangeEditSymbol(item);
                        break;
                    }
                }
                EnterOnSearch = false;
            }
            #endregion

            #region 滚轮
            // Ignores the wheel over the wave-file window at the right edge.
            if (Input.mouseScrollDelta.y != 0 && Input.mousePosition.x < Screen.width - Move.WaveFileWindowWidth)
            {
                if (Shift)
                {
                    // Shift zooms vertically: above Y = 512 the wave, below it the spectrum. Ctrl
                    // pans, Alt steps the highlighted pitch, and plain scroll zooms horizontally
                    // around the pointer.
                    if (Input.mousePosition.y > 512)
                        ChangeScaleY(ScaleY * Mathf.Pow(ChangeScaleYSensitivity, Input.mouseScrollDelta.y));
                    else
                        FirScaleY *= Mathf.Pow(ChangeFirScaleYSensitivity, Input.mouseScrollDelta.y);
                }
                else if (Ctrl)
                {
                    ViewAreaX -= ChangeViewAreaXSensitivity * Input.mouseScrollDelta.y / InterfaceW;
                }
                else if (Alt)
                {
                    ChangeShowPitchIndex(ShowPitchIndex + (int)Input.mouseScrollDelta.y);
                }
                else
                {
                    ChangeScaleX(ScaleX * Mathf.Pow(ChangeScaleXSensitivity, Input.mouseScrollDelta.y));
                }
            }
            #endregion
            // Uses last frame's playing state, so the cursor still updates on the frame playback
            // stops, and it pauses once it reaches the end cursor.
            if (LastIsPlaying)
            {
                TimeCursor.position = new Vector2(MS2Mouse(Audio.time * 1000), TimeCursor.position.y);
                TimeCursor.localScale = new Vector3(1, 1, TimeCursor.anchoredPosition.x / ScaleX);
                if (TimeCursor.position.x >= EndCursor.position.x)
                    Pause();
            }
            LastIsPlaying = Audio.isPlaying;
        }
        #endregion
        /// <summary>
        /// Asks Fir to pause, then blocks until Fir.IsRun reports false.
        /// </summary>
        void OnApplicationQuit()
        {
            Fir.Pause();
            while (Fir.IsRun) ;
        }
        #region 功能
        /// <summary>
        /// Forces the window to be at least 20 pixels wider than the wave-file window. minScaleX
        /// fits the whole wave into the view, and the current zoom is clamped again.
        /// </summary>
        public void OnEditWidthChange()
        {
            if (Screen.width < Move.WaveFileWindowWidth + 20)
                Screen.SetResolution((int)Move.WaveFileWindowWidth + 20, Screen.height, false);

            minScaleX = ViewWindowW / (EditWave.Length - 1);
            ChangeScaleX(ScaleX);
        }
        public void OnWaveHeightChange()
        {
            // Fits the full sample range into the pane; 16-bit audio in 400 pixels gives 400 /
            // 65536 ≈ 0.0061.
            minScaleY = WaveInterfaceH / Mathf.Pow(2, EditWave.BitsPerSample);
            ChangeScaleY(ScaleY);
        }
        /// <summary>
        /// Maps the scrollbar 0..1 to an offset of 0..−(InterfaceW − ViewWindowW); with 5000 and
        /// 1000 pixels, 0.5 gives −2000, and it shifts the wave and both curves to match.
        /// </summary>
        public void ChangeScrollH()
        {
            InterfaceX = -ViewAreaX * (InterfaceW - ViewWindowW);
            DrawWave();
            FrequencyCurve.SetScaleAndOffset(new Vector2(ScaleX * 512f, FS * FirScaleY / UnitFrequency), new Vector2(-Interface.anchoredPosition.x / ScaleX / 512f, -FirScaleY));
            ZEndCurve.SetScaleAndOffset(new Vector2(ScaleX * 512f, FirScaleY / UnitFrequency), new Vector2(-Interface.anchoredPosition.x / ScaleX / 512f, -FirScaleY));
        }
        void ChangeScaleY(float scaleY)
        {
            ScaleY = VSMath.LimitRange(scaleY, minScaleY, maxScaleY);
            DrawWave();
        }
        /// <summary>
        /// Zooms around the pointer: it reads the sample under the pointer before rescaling, then
        /// picks the scroll value that puts index × ScaleX back under the pointer.
        /// </summary>
        void ChangeScaleX(float scaleX)
        {
            float index = MouseX2Index(Input.mousePosition.x);
            ScaleX = VSMath.LimitRange(scaleX, minScaleX, maxScaleX);
            Interface.sizeDelta = new Vector2(InterfaceW, 0);
            ViewAreaX = (index * ScaleX - Input.mousePosition.x + ViewWindowX) / (InterfaceW - ViewWindowW);
            ScrollH.size = ViewWindowW / InterfaceW;
            ChangeScrollH();
            // Markers and cursors keep their sample index in localScale.z, so only their pixel
            // positions need recomputing.
            CP.anchoredPosition = new Vector2(CP.localScale.z * ScaleX, 0);
            PP.anchoredPosition = new Vector2(PP.localScale.z * ScaleX, 0);
            SP.anchoredPosition = new Vector2(SP.localScale.z * ScaleX, 0);
            EP.anchoredPosition = new Vector2(EP.localScale.z * ScaleX, 0);
            Overlap.anchoredPosition = new Vector2(Overlap.localScale.z * ScaleX, 0);
            TimeCursor.anchoredPosition = new Vector2(TimeCursor.localScale.z * ScaleX, 0);
            EndCursor.anchoredPosition = new Vector2(EndCursor.localScale.z * ScaleX, 0);
            Left.sizeDelta = new Vector2(CPIndex * ScaleX, 0);
            Right.sizeDelta = new Vector2((editWave.Data.Count - EPIndex) * ScaleX, 0);
            Lerp.anchoredPosition = new Vector2(CPIndex * ScaleX, 0);
            Lerp.sizeDelta = new Vector2((OverlapIndex - CPIndex) * ScaleX, 0);
            // Each side strip is one 512-sample block wide.
            LeftSide.sizeDelta = new Vector2(512 * ScaleX, 0);
            RightSide.sizeDelta = new Vector2(512 * ScaleX, 0);
        }
        /// <summary>
        /// Un-highlights the old label and wraps the index over the Pitch values. Label height is
        /// (frequency / UnitFrequency − 1) × FirScaleY; 440 Hz at 44100 Hz and scale 1 gives about
        /// 9.2 pixels.
        /// </summary>
        void ChangeShowPitchIndex(int index)
        {
            (Pitchs[ShowPitchIndex].transform.Find("Text").GetComponent<Text>()).color = Color.white;
            ShowPitchIndex = VSMath.Mod(index, (int)Pitch.Count);
            float h = (Theory.GetFrequency((Pitch)ShowPitchIndex) / UnitFrequency - 1) * FirScaleY;
            // Labels at 512 pixels or higher are hidden.
            if (h < 512)
            {
                (Pitchs[ShowPitchIndex].transform.Find("Text").GetComponent<Text>()).color = HighlightPitchColor;
                Pitchs[ShowPitchIndex].GetComponent<RectTransform>().anchoredPosition = new Vector2(0, h);
                Pitchs[ShowPitchIndex].SetActive(true);
            }
            else
                Pitchs[ShowPitchIndex].SetActive(false);
            float st = h;
            // Walks upward from the highlighted label and shows a label only if it is at least
            // PitchIndexGap above the last one shown, so labels do not overlap.
            for (int i = ShowPitchIndex + 1; i < Pitchs.Count; i++)
            {
                float j = (Theory.GetFrequency((Pitch)i) / UnitFrequency - 1) * FirScaleY;
                if (j < 512)
                    if (j - st >= PitchIndexGap)
                    {
                        st = j;
                        Pitchs[i].GetComponent<RectTransform>().anchoredPosition = new Vector2(0, j);
                        Pitchs[i].SetActive(true);
                    }
                    else
                        Pitchs[i].SetActive(false);
                else
                    Pitchs[i].SetActive(false);
            }
            st = h;
            // Same thinning going downward.
            for (int i = ShowPitchIndex - 1; i >= 0; i--)
            {
                float j = (Theory.GetFrequency((Pitch)i) / UnitFrequency - 1) * FirScaleY;
                if (j < 512)
                    if (st - j >= PitchIndexGap)
                    {
                        st = j;
                        Pitchs[i].GetComponent<RectTransform>().anchoredPosition = new Vector2(0, j);
                        Pitchs[i].SetActive(true);
                    }
                    else
                        Pitchs[i].SetActive(false);
                else
                    Pitchs[i].SetActive(false);
            }
        }
        /// <summary>
        /// Saves nothing: it deselects the old symbol, selects the new one, loads its wave and
        /// places markers from the stored milliseconds. SymbolIndex is set before EditWave because
        /// the setter reads the curve data by that index.
        /// </summary>
        public void ChangeEditSymbol(Symbol symbol)
        {
            Symbols[SymbolIndex].OnDeEdit();
            SymbolIndex = Symbols.IndexOf(symbol);
            Symbols[SymbolIndex].OnEdit();
            // LoadVSDXMF only creates symbols whose Symbol is non-empty, so [0] and the last
            // character exist. A leading space and a trailing space each get their own prefix.
            if (Symbols[SymbolIndex].VSDXMF.Symbol[0] == ' ')
                SymbolText.text = "开头音" + Symbols[SymbolIndex].VSDXMF.Symbol;
            else if (Symbols[SymbolIndex].VSDXMF.Symbol[Symbols[SymbolIndex].VSDXMF.Symbol.Length - 1] == ' ')
                SymbolText.text = "结束音" + Symbols[SymbolIndex].VSDXMF.Symbol;
            else
                SymbolText.text = Symbols[SymbolIndex].VSDXMF.Symbol;
            string path = Symbols[SymbolIndex].VSDXMF.FileName;
            SymbolFileName.text = path;
            WavePath = FolderPath + "\\" + path;
            EditWave = MonoStream.ReadWAV(WavePath);
            // Set in this order, a later setter can still pull an earlier marker to keep the
            // ordering rules.
            CPIndex = MS2Index(Symbols[SymbolIndex].VSDXMF.CP);
            PPIndex = MS2Index(Symbols[SymbolIndex].VSDXMF.PP);
            SPIndex = MS2Index(Symbols[SymbolIndex].VSDXMF.SP);
            EPIndex = MS2Index(Symbols[SymbolIndex].VSDXMF.EP);
            OverlapIndex = MS2Index(Symbols[SymbolIndex].VSDXMF.Overlap);
            // Resets the end cursor to the right edge of the view.
            EndCursor.position = new Vector2(ViewWindowW, EndCursor.position.y);
            EndCursor.localScale = new Vector3(1, 1, EndCursor.anchoredPosition.x / ScaleX);
            lastPlay = VSMath.LimitRange((int)MouseX2Index(TimeCursor.position.x), 0, ed);
        }

        /// <summary>
        /// Returns false when the picker is cancelled. Otherwise it replaces the symbol list, skips
        /// entries with an empty Symbol or a FileName starting with '#', lists the folder's .wav
        /// files, starts Fir and opens the first symbol.
        /// </summary>
        public bool LoadVSDXMF()
        {
            string path = FileHandle.OpenFile("选择VSDXMF文件", Filter.VSDXMFFILTER);
            if (path != null)
            {
                List<VSDXMF> vsdxmfs = VSDXMF.ReadVSDXMF(path);
                // An empty or unreadable file opens the picker again, and this repeats until the
                // user cancels. A cancel keeps the list that is open.
                if (vsdxmfs == null || vsdxmfs.Count == 0)
                    return LoadVSDXMF();
                VSDXMFPath = path;
                VSDXMFs = vsdxmfs;
                SymbolIndex = 0;
                // Destroys the old symbol objects before clearing the static list, so none are
                // left in the scene.
                for (int i = Symbols.Count - 1; i >= 0; i--)
                {
                    Destroy(Symbols[i].gameObject);
                }
                Symbols.Clear();
                for (int i = 0; i < VSDXMFs.Count; i++)
                {
                    if (VSDXMFs[i].Symbol.Length > 0)
                        if (VSDXMFs[i].FileName[0] != '#')
                        {
                            Symbol symbol = Instantiate(P_Symbol, WaveFilesContent).GetComponent<Symbol>();
                            symbol.VSDXMF = VSDXMFs[i];
                            if (VSDXMFs[i].Symbol[0] == ' ')
                                symbol.text.text = "开头音 " + VSDXMFs[i].Symbol;
                            else if (VSDXMFs[i].Symbol[VSDXMFs[i].Symbol.Length - 1] == ' ')
                                symbol.text.text = "结束音 " + VSDXMFs[i].Symbol;
                            else
                                symbol.text.text = VSDXMFs[i].Symbol;
                            Symbols.Add(symbol);
                        }
                }
                // Wave files are looked up in the folder that holds the chosen list.
                DirectoryInfo directoryInfo = new DirectoryInfo(new FileInfo(VSDXMFPath).Directory.FullName);
                FolderPath = directoryInfo.FullName;
                WaveFiles.Clear();
                for (int i = WaveNameOptions.Count - 1; i >= 0; i--)
                {
                    Destroy(WaveNameOptions[i].gameObject);
                }
                WaveNameOptions.Clear();
                // The extension test is an exact string comparison, so only lowercase ".wav" is
                // listed.
                foreach (var item in directoryInfo.GetFiles())
                    if (item.Extension == ".wav")
                    {
                        WaveFiles.Add(item.FullName);
                        WaveName waveName = Instantiate(P_WaveName, WaveContent).GetComponent<WaveName>();
                        waveName.Text = item.Name;
                        WaveNameOptions.Add(waveName);
                    }
                Fir.RenderIndex = WaveIndex;
                Fir.Start();
                ChangeEditSymbol(Symbols[0]);
                return true;
            }
            else
                return false;
        }
        /// <summary>
        /// Zooms fully out on both axes for a newly loaded wave, then syncs the scroll offset,
        /// thumb size and interface width.
        /// </summary>
        public void ShowWave()
        {
            minScaleX = ViewWindowW / (EditWave.Length - 1);
            minScaleY = WaveInterfaceH / Mathf.Pow(2, EditWave.BitsPerSample);
            Scale = new Vector2(minScaleX, minScaleY);
            ChangeScrollH();
            ScrollH.size = ViewWindowW / InterfaceW;
            Interface.sizeDelta = new Vector2(InterfaceW, 0);
        }
        void DrawWave()
        {
            // The renderer gets the pixel scale and the first visible sample, −InterfaceX /
            // ScaleX.
            WavePart.GetComponent<WaveRenderer>().SetScaleAndOffset(new Vector2(ScaleX, ScaleY), new Vector2(-Interface.anchoredPosition.x / ScaleX, 0));
        }
        /// <summary>
        /// Creates only the labels that are still missing, so repeat calls after a sample-rate
        /// change add no duplicates.
        /// </summary>
        void ShowPitch()
        {
            for (int i = Pitchs.Count; i < (int)Pitch.Count; i++)
            {
                GameObject pitch = Instantiate(P_Pitch, ViewArea);
                pitch.transform.Find("Text").GetComponent<Text>().text = ((Pitch)i).ToString();
                Pitchs.Add(pitch);
            }
            ChangeShowPitchIndex(ShowPitchIndex);
        }
        #endregion
        #region 播放器
        public void Pause()
        {
            Audio.Pause();
        }
        public void Play()
        {
            // Playback always goes through OnPlay, which reads the file again.
            StartCoroutine(OnPlay());//加载音频文件
        }
        /// <summary>
        /// Loads WavePath from disk as a clip and destroys the previous clip. If the time cursor is
        /// at or past the end cursor it replays from lastPlay; otherwise it starts from the time
        /// cursor, clamped to 0..ed.
        /// </summary>
        IEnumerator OnPlay()
        {
            using (UnityWebRequest audio = UnityWebRequestMultimedia.GetAudioClip(WavePath, AudioType.WAV))
            {
                yield return audio.SendWebRequest();
                if (Audio.clip != null)
                    Destroy(Audio.clip);
                Audio.clip = DownloadHandlerAudioClip.GetContent(audio);
                if (TimeCursor.position.x >= EndCursor.position.x)
                {
                    Audio.timeSamples = lastPlay;
                }
                else
                {
                    lastPlay = VSMath.LimitRange((int)MouseX2Index(TimeCursor.position.x), 0, ed);
                    Audio.timeSamples = lastPlay;
                }
                Audio.Play();
            }
        }
        #endregion
        /// <summary>
        /// Inverse of placing a sample at ViewWindowX + InterfaceX + index × ScaleX, without
        /// clamping; with 100, −2000 and 2, pointer X 500 gives (500 − 100 + 2000) / 2 = 1200.
        /// </summary>
        public float MouseX2Index(float x)
        {
            return (x - ViewWindowX - InterfaceX) / ScaleX;
        }
        public double MouseX2MS(float x)
        {
            // The sample index under x is clamped to 0..Length.
            return VSMath.LimitRange((x - ViewWindowX - InterfaceX) / ScaleX, 0, EditWave.Length) * 1000 / SamplesPerSec;
        }
        /// <summary>
        /// Inverse of MouseX2MS without its clamp; milliseconds go to samples, then to pixels, then
        /// to screen X.
        /// </summary>
        public float MS2Mouse(double ms)
        {
            return (float)ms / 1000 * SamplesPerSec * ScaleX + InterfaceX + ViewWindowX;
        }
        /// <summary>
        /// 250 ms at 44100 Hz gives sample 11025.
        /// </summary>
        public float MS2Index(double x)
        {
            return (float)x / 1000 * SamplesPerSec;
        }
        /// <summary>
        /// Inverse of MS2Index; sample 11025 at 44100 Hz gives 250 ms.
        /// </summary>
        public float Index2MS(float index)
        {
            return index * 1000 / SamplesPerSec;
        }
    }
}
