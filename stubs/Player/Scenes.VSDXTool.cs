// Stand-in for the game engine's player: the scene of the VSDXTool program.
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.EventSystems;
using UnityEngine.UI;
using V = Player.VoiceBankUi;

namespace Player
{
    public static partial class Scenes
    {
        /// <summary>
        /// The voice-bank marker on a 1920×1080 screen (y up from the bottom):
        ///   Edit (x 0..1620): VSDXTool and the AudioSource; the pointer events of the panels reach VSDXTool.
        ///     ScrollH: the horizontal scrollbar (y 0..20).
        ///     ViewArea (from y 20): the pitch panel y 20..532 (FirInterface: FirImage, FrequencyCurve,
        ///       ZEndCurve, AverageLine; pitch labels), the wave panel y 532..1020 (WaveInterface/WavePart),
        ///       Interface: the scrolled marks CP, PP, SP, EP, Overlap (drag them), cursors and shades.
        ///   Bar (y 1040..1080): SymbolText, SymbolFileName (click: wave search), Search and WaveList/WaveContent,
        ///     FrequencyScale and AverageFrequency (drag them sideways), ReFrequency, Play, Pause.
        ///   Files (x 1620..1920): SymbolSearch and Content (the marker list rows); Divider (HorizontalMove).
        /// Awake opens the .vsdxmf through the file dialog (the first input line).
        /// </summary>
        public static void VSDXTool()
        {
            GameObject edit = Ui("Edit", null, typeof(BrabeVia.VSDXTool), typeof(AudioSource));
            Place(edit, 0, 0, 1620, 1080, 0, 0);
            BrabeVia.VSDXTool tool = edit.GetComponent<BrabeVia.VSDXTool>();
            tool.Audio = edit.GetComponent<AudioSource>();
            tool.MinColor = new Color(0, 0, 0, 1);
            tool.MiddleColor = new Color(0.8f, 0.2f, 0.1f, 1);
            tool.MiddleRatio = 0.5f;
            tool.MaxColor = new Color(1, 1, 0.6f, 1);
            tool.HighlightPitchColor = new Color(1, 0.8f, 0, 1);
            tool.StretchCursor = new Texture2D(20, 20);
            tool.DefaultCursor = new Texture2D(20, 20);

            tool.ScrollH = Place(Ui("ScrollH", edit.transform, typeof(Scrollbar)), 0, 0, 1620, 20, 0, 0).GetComponent<Scrollbar>();
            tool.ScrollH.onValueChanged.AddPersistentListener(v => tool.ChangeScrollH());

            GameObject view = Place(Ui("ViewArea", edit.transform), 0, 20, 1620, 1020, 0, 0);
            tool.ViewArea = (RectTransform)view.transform;
            GameObject fir = Place(Ui("FirInterface", view.transform), 0, 0, 1620, 512, 0, 0);
            tool.FirInterface = (RectTransform)fir.transform;
            SetField(tool, "FirImage", Place(Ui("FirImage", fir.transform, typeof(Image)), 0, 0, 1620, 512, 0, 0).GetComponent<Image>());
            tool.ZEndCurve = V.Curve("ZEndCurve", fir.transform, new Color(0.3f, 0.6f, 1, 1));
            tool.FrequencyCurve = V.Curve("FrequencyCurve", fir.transform, new Color(0, 1, 0.4f, 1));
            SetField(tool, "AverageLine", Place(Ui("AverageLine", fir.transform, typeof(Image)), 0, 0, 1620, 1, 0, 0.5f).transform);
            GameObject wave = Place(Ui("WaveInterface", view.transform), 0, 512, 1620, 488, 0, 0);
            tool.WaveInterface = (RectTransform)wave.transform;
            tool.WavePart = (RectTransform)Place(Ui("WavePart", wave.transform, typeof(BrabeVia.WaveRenderer)), 0, 244, 1620, 488, 0, 0.5f).transform;

            GameObject inter = Place(Ui("Interface", view.transform), 0, 0, 1620, 0, 0, 0);
            tool.Interface = (RectTransform)inter.transform;
            tool.Left = V.Shade("Left", inter.transform, 0);
            tool.Right = V.Shade("Right", inter.transform, 1);
            tool.Lerp = V.Shade("Lerp", inter.transform, 0);
            tool.LeftSide = V.Shade("LeftSide", inter.transform, 0);
            tool.RightSide = V.Shade("RightSide", inter.transform, 1);
            tool.TimeCursor = V.Line("TimeCursor", inter.transform);
            tool.EndCursor = V.Line("EndCursor", inter.transform);
            tool.CP = V.Mark("CP", inter.transform, tool, tool.MoveCP);
            tool.Overlap = V.Mark("Overlap", inter.transform, tool, tool.MoveOverlap);
            tool.PP = V.Mark("PP", inter.transform, tool, tool.MovePP);
            tool.SP = V.Mark("SP", inter.transform, tool, tool.MoveSP);
            tool.EP = V.Mark("EP", inter.transform, tool, tool.MoveEP);

            GameObject bar = Place(Ui("Bar", null), 0, 1040, 1620, 40, 0, 0);
            tool.SymbolText = Place(Ui("SymbolText", bar.transform, typeof(Text)), 0, 0, 300, 40, 0, 0).GetComponent<Text>();
            GameObject fileName = Place(Ui("SymbolFileName", bar.transform, typeof(Text), typeof(Button)), 300, 0, 300, 40, 0, 0);
            tool.SymbolFileName = fileName.GetComponent<Text>();
            fileName.GetComponent<Button>().onClick.AddPersistentListener(tool.ShowWaveSearch);
            GameObject search = Place(Ui("Search", bar.transform, typeof(InputField), typeof(BrabeVia.OnInput)), 300, 0, 300, 40, 0, 0);
            tool.Search = search.GetComponent<InputField>();
            tool.Search.onValueChanged.AddPersistentListener(s => tool.OnSearchValueChange());
            tool.Search.onEndEdit.AddPersistentListener(s => tool.OnEndSearch());
            search.SetActive(false);
            GameObject list = Place(Ui("WaveList", bar.transform, typeof(Image)), 300, -600, 300, 600, 0, 0);
            tool.WaveList = list;
            tool.WaveContent = Place(Ui("WaveContent", list.transform), 0, 600, 300, 0, 0, 1).transform;
            list.SetActive(false);
            Text scale = Place(Ui("FrequencyScale", bar.transform, typeof(Text), typeof(VSDXToolTrigger)), 700, 0, 100, 40, 0, 0).GetComponent<Text>();
            scale.text = "1";
            SetField(tool, "FrequencyScale", scale);
            scale.GetComponent<VSDXToolTrigger>().PointerDown.AddPersistentListener(() => tool.DSP = 0);
            scale.GetComponent<VSDXToolTrigger>().Drag.AddPersistentListener(tool.ChangeFS);
            Text average = Place(Ui("AverageFrequency", bar.transform, typeof(Text), typeof(VSDXToolTrigger)), 800, 0, 150, 40, 0, 0).GetComponent<Text>();
            average.text = "0";
            SetField(tool, "AverageFrequency", average);
            average.GetComponent<VSDXToolTrigger>().PointerDown.AddPersistentListener(() => tool.DSP = 0);
            average.GetComponent<VSDXToolTrigger>().Drag.AddPersistentListener(tool.ChangeF);
            Place(Ui("ReFrequency", bar.transform, typeof(Button)), 950, 0, 120, 40, 0, 0).GetComponent<Button>().onClick.AddPersistentListener(tool.ReFrequency);
            Place(Ui("Play", bar.transform, typeof(Button)), 1100, 0, 80, 40, 0, 0).GetComponent<Button>().onClick.AddPersistentListener(tool.Play);
            Place(Ui("Pause", bar.transform, typeof(Button)), 1180, 0, 80, 40, 0, 0).GetComponent<Button>().onClick.AddPersistentListener(tool.Pause);

            GameObject files = Place(Ui("Files", null, typeof(Image)), 1620, 0, 300, 1080, 0, 0);
            GameObject symbolSearch = Place(Ui("SymbolSearch", files.transform, typeof(InputField), typeof(BrabeVia.OnInput)), 0, 1040, 300, 40, 0, 0);
            tool.SymbolSearch = symbolSearch.GetComponent<InputField>();
            tool.SymbolSearch.onValueChanged.AddPersistentListener(s => tool.OnSymbolSearchValueChange());
            tool.SymbolSearch.onEndEdit.AddPersistentListener(s => tool.OnSymbolSearchEnd());
            tool.WaveFilesContent = Place(Ui("Content", files.transform), 0, 1040, 300, 0, 0, 1).transform;
            GameObject divider = Place(Ui("Divider", null, typeof(Image), typeof(BrabeVia.HorizontalMove)), 1620, 0, 4, 1080, 0.5f, 0);
            BrabeVia.HorizontalMove move = divider.GetComponent<BrabeVia.HorizontalMove>();
            move.WaveEidtWindow = (RectTransform)edit.transform;
            move.WaveFileWindow = (RectTransform)files.transform;
            SetField(tool, "Move", move);

            GameObject symbol = Place(Prefab("P_Symbol", typeof(Image), typeof(BrabeVia.Symbol)), 0, 0, 300, 24, 0, 1);
            symbol.GetComponent<BrabeVia.Symbol>().text = Place(Ui("Text", symbol.transform, typeof(Text)), 0, 0, 300, 24, 0, 1).GetComponent<Text>();
            tool.P_Symbol = symbol;
            GameObject waveName = Place(Prefab("P_WaveName", typeof(Image), typeof(BrabeVia.WaveName)), 0, 0, 300, 24, 0, 1);
            waveName.GetComponent<BrabeVia.WaveName>().text = Place(Ui("Text", waveName.transform, typeof(Text)), 0, 0, 300, 24, 0, 1).GetComponent<Text>();
            tool.P_WaveName = waveName;
            GameObject pitch = Place(Prefab("P_Pitch", typeof(Image)), 0, 0, 1620, 1, 0, 0.5f);
            Place(Ui("Text", pitch.transform, typeof(Text)), 0, 0, 40, 14, 0, 0);
            tool.P_Pitch = pitch;
        }
    }

    /// <summary>Layout and wiring helpers of the voice-bank tool scenes (VSDXTool, VSDXPackTool).</summary>
    public static partial class VoiceBankUi
    {
        public static BrabeVia.WaveRenderer Curve(string name, Transform parent, Color color)
        {
            BrabeVia.WaveRenderer curve = Scenes.Place(Scenes.Ui(name, parent, typeof(BrabeVia.WaveRenderer)), 0, 0, 1620, 512, 0, 0).GetComponent<BrabeVia.WaveRenderer>();
            curve.color = color;
            return curve;
        }

        public static RectTransform Shade(string name, Transform parent, float pivotX)
        {
            GameObject go = Scenes.Place(Scenes.Ui(name, parent, typeof(Image)), 0, 0, 0, 1000, pivotX, 0);
            go.GetComponent<Image>().color = new Color(0, 0, 0, 0.3f);
            return (RectTransform)go.transform;
        }

        public static RectTransform Line(string name, Transform parent)
        {
            return (RectTransform)Scenes.Place(Scenes.Ui(name, parent, typeof(Image)), 0, 0, 2, 1000, 0.5f, 0).transform;
        }

        /// <summary>A mark: pressing it keeps the grab offset (BeginDrag), dragging moves it, hovering shows the stretch cursor.</summary>
        public static RectTransform Mark(string name, Transform parent, BrabeVia.VSDXTool tool, UnityAction move)
        {
            GameObject go = Scenes.Place(Scenes.Ui(name, parent, typeof(Image), typeof(VSDXToolTrigger)), 0, 0, 6, 1000, 0.5f, 0);
            RectTransform rt = (RectTransform)go.transform;
            VSDXToolTrigger trigger = go.GetComponent<VSDXToolTrigger>();
            trigger.PointerEnter.AddPersistentListener(tool.SetStretchCursor);
            trigger.PointerExit.AddPersistentListener(tool.SetDefaultCursor);
            trigger.PointerDown.AddPersistentListener(() => tool.BeginDrag(rt));
            trigger.Drag.AddPersistentListener(move);
            return rt;
        }
    }

    /// <summary>
    /// Stands in for the engine's EventTrigger as the VSDXTool scene uses it (the marks and the
    /// frequency labels): each pointer event it receives calls its list of handlers.
    /// </summary>
    public class VSDXToolTrigger : MonoBehaviour, IPointerEnterHandler, IPointerExitHandler, IPointerDownHandler, IDragHandler
    {
        public UnityEvent PointerEnter;
        public UnityEvent PointerExit;
        public UnityEvent PointerDown;
        public UnityEvent Drag;

        /// <summary>
        /// Each handler here drops eventData and invokes its event with no arguments, unlike
        /// Unity's EventTrigger, which passes the pointer event data to its listeners as
        /// BaseEventData. This stub also answers only enter, exit, down and drag, while
        /// EventTrigger also handles the other pointer, drag, scroll, select and submit events.
        /// </summary>
        public void OnPointerEnter(PointerEventData eventData) => PointerEnter.Invoke();
        public void OnPointerExit(PointerEventData eventData) => PointerExit.Invoke();
        public void OnPointerDown(PointerEventData eventData) => PointerDown.Invoke();
        public void OnDrag(PointerEventData eventData) => Drag.Invoke();
    }
}
