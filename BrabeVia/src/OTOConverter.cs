/*
 * Edits a list of VSDXMF entries through their Symbol text, showing one Marker object per entry,
 * then saves or imports the result. The static vsdxmfs and Markers lists are kept parallel by
 * index: Show builds one marker per entry in order, and DeleteMarker removes an entry and its
 * marker together. Rewrites walk forward and refresh each marker. Removals walk backward, so
 * deleting item i never shifts an item not yet visited. Each action appends a line to message,
 * which Update renders into the scrolling log.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using UTAU;

namespace BrabeVia
{
    public class OTOConverter : MonoBehaviour {
        public VSDXMFTool VSDXMFTool;
        public Text OTOPath;
        /// <summary>
        /// Shared with the static DeleteMarker; stays null until Show runs.
        /// </summary>
        private static List<VSDXMF> vsdxmfs;

        private List<string> message = new List<string>();
        private static List<Marker> Markers = new List<Marker>();

        private float vertical;

        public InputField Suffix;
        public InputField Prefix;

        public InputField PrefixRemove;
        public InputField SuffixRemove;

        public InputField Origin;
        public InputField Current;

        public Transform MarkerContent;
        public GameObject Marker;
        public Scrollbar MessageVertical;
        public Text Message;

        private void Start() {
            
        }

        /// <summary>
        /// Rebuilds the whole log text and resizes it to its preferred size every frame; the scroll
        /// value read here is written back in LateUpdate so the resize does not leave the view at
        /// another position.
        /// </summary>
        private void Update() {
            vertical = MessageVertical.value;
            string text = "";
            for (int i = 0; i < message.Count; i++) {
                text += message[i] + "\r\n";
            }
            Message.text = text;
            Message.GetComponent<RectTransform>().sizeDelta = new Vector2(LayoutUtility.GetPreferredWidth(Message.GetComponent<RectTransform>()), LayoutUtility.GetPreferredHeight(Message.GetComponent<RectTransform>()));
        }

        private void LateUpdate() {
            MessageVertical.value = vertical;
        }

        /// <summary>
        /// Clears the log and old markers first, walking a copy because DeleteMarker edits Markers.
        /// The list passed in then becomes the shared list and is edited in place.
        /// </summary>
        public void Show(List<VSDXMF> vsdxmfs) {
            message.Clear();
            foreach (var item in Markers.ToArray()) {
                DeleteMarker(item);
            }
            OTOConverter.vsdxmfs = vsdxmfs;
            for (int i = 0; i < vsdxmfs.Count; i++) {
                Marker marker = Instantiate(Marker, MarkerContent).GetComponent<Marker>();
                marker.VSDXMF = vsdxmfs[i];
                Markers.Add(marker);
                marker.CorrectUI();
            }
            GetComponent<CanvasGroup>().alpha = 1;
            GetComponent<CanvasGroup>().blocksRaycasts = true;
        }

        public void DeleteSuffix() {
            DeleteSuffix(Suffix.text);
        }

        /// <summary>
        /// Ends-with test: the last match must sit at the symbol length minus the suffix length.
        /// Example: ka_L with suffix _L has last index 2 = 4 - 2, giving ka.
        /// </summary>
        public void DeleteSuffix(string suffix) {
            if (suffix == "") {
                SendError("未输入后缀！");
                return;
            }
            int length = suffix.Length;
            for (int i = 0; i < vsdxmfs.Count; i++) {
                VSDXMF vsdxmf = vsdxmfs[i];
                int index = vsdxmf.Symbol.LastIndexOf(suffix);
                if (index != -1 && vsdxmf.Symbol.Length - length == index) {
                    vsdxmf.Symbol = vsdxmf.Symbol.Substring(0, index);
                    Markers[i].CorrectUI();
                }
            }
            SendMessage("删除后缀成功！");
        }

        public void DeletePrefix() {
            DeletePrefix(Prefix.text);
        }

        /// <summary>
        /// Strips the prefix from every symbol that starts with it; the entry itself stays.
        /// </summary>
        public void DeletePrefix(string prefix) {
            if (prefix == "") {
                SendError("未输入前缀！");
                return;
            }
            int length = prefix.Length;
            for (int i = 0; i < vsdxmfs.Count; i++) {
                VSDXMF vsdxmf = vsdxmfs[i];
                if (vsdxmf.Symbol.IndexOf(prefix) == 0) {
                    vsdxmf.Symbol = vsdxmf.Symbol.Substring(length, vsdxmf.Symbol.Length - length);
                    Markers[i].CorrectUI();
                }
            }
            SendMessage("删除前缀成功！");
        }

        public void RemovePrefix() {
            RemovePrefix(PrefixRemove.text);
        }

        /// <summary>
        /// Unlike DeletePrefix, drops whole entries whose symbol starts with the prefix.
        /// </summary>
        public void RemovePrefix(string prefix) {
            if (prefix == "") {
                SendError("未输入前缀！");
                return;
            }
            for (int i = vsdxmfs.Count - 1; i >= 0 ; i--) {
                if (vsdxmfs[i].Symbol.IndexOf(prefix) == 0) {
                    DeleteMarker(Markers[i]);
                }
            }
            SendMessage("剔除前缀为" + prefix + "的项成功！");
        }

        public void RemoveSuffix() {
            RemoveSuffix(SuffixRemove.text);
        }

        /// <summary>
        /// Drops whole entries, using the same ends-with test as DeleteSuffix.
        /// </summary>
        public void RemoveSuffix(string suffix) {
            if (suffix == "") {
                SendError("未输入后缀！");
                return;
            }
            int length = suffix.Length;
            for (int i = vsdxmfs.Count - 1; i >= 0; i--) {
                VSDXMF vsdxmf = vsdxmfs[i];
                int index = vsdxmf.Symbol.LastIndexOf(suffix);
                if (index != -1 && vsdxmf.Symbol.Length - length == index) {
                    DeleteMarker(Markers[i]);
                }
            }
            SendMessage("剔除后缀为" + suffix + "的项成功！");
        }

        /// <summary>
        /// Only symbols with no space are converted. The LSD lookup result is split on #, and its
        /// first two parts are joined with a space, so a result of k#a gives k a; an empty first
        /// part leaves the entry as it was.
        /// </summary>
        public void ConvertCV() {
            for (int i = 0; i < vsdxmfs.Count; i++) {
                VSDXMF vsdxmf = vsdxmfs[i];
                if (!vsdxmf.Symbol.Contains(" ")) {
                    string[] symbols = VSDXMFTool.LSD.GetSymbol(vsdxmf.Symbol).Split('#');
                    if (symbols[0] == "") {
                        continue;
                    }
                    vsdxmf.Symbol = symbols[0] + " " + symbols[1];
                    Markers[i].CorrectUI();
                }
            }
            SendMessage("转换CV成功！");
        }

        /// <summary>
        /// Keeps only entries whose symbol has a space and whose first two space-separated parts
        /// both appear in LSD.Symbols; anything else, including a symbol with no space, is deleted.
        /// </summary>
        public void DeleteUseless() {
            for (int i = vsdxmfs.Count - 1; i >= 0; i--) {
                VSDXMF vsdxmf = vsdxmfs[i];
                if (vsdxmf.Symbol.Contains(" ")) {
                    string[] symbols = vsdxmf.Symbol.Split(' ');
                    int symbolIndex1 = VSDXMFTool.LSD.Symbols.IndexOf(symbols[0]);
                    int symbolIndex2 = VSDXMFTool.LSD.Symbols.IndexOf(symbols[1]);
                    if (symbolIndex1 >= 0 && symbolIndex1 < VSDXMFTool.LSD.Symbols.Count && symbolIndex2 >= 0 && symbolIndex2 < VSDXMFTool.LSD.Symbols.Count) {
                        continue;
                    }
                }
                DeleteMarker(Markers[i]);
            }
            SendMessage("剔除无效项成功！");
        }

        /// <summary>
        /// Walking backward keeps the last occurrence of each symbol. Example: a, b, a keeps the
        /// entries at indexes 1 and 2 and drops index 0.
        /// </summary>
        public void DeleteRepeat() {
            List<string> existSymbols = new List<string>();
            for (int i = vsdxmfs.Count - 1; i >= 0; i--) {
                VSDXMF vsdxmf = vsdxmfs[i];
                if (existSymbols.Contains(vsdxmf.Symbol)) {
                    DeleteMarker(Markers[i]);
                } else {
                    existSymbols.Add(vsdxmf.Symbol);
                }
            }
            SendMessage("剔除重复项成功！");
        }

        public void RePlace() {
            RePlace(Origin.text, Current.text);
        }

        /// <summary>
        /// Replaces whole space-separated parts equal to origin, never substrings, then rejoins
        /// them with the same separators; every marker is refreshed whether or not it changed.
        /// </summary>
        public void RePlace(string origin, string current) {

            if (origin == "") {
                SendError("未输入替换前音素");
                return;
            }
            for (int i = 0; i < vsdxmfs.Count; i++) {
                VSDXMF vsdxmf = vsdxmfs[i];
                string[] symbols = vsdxmf.Symbol.Split(' ');
                for (int j = 0; j < symbols.Length; j++) {
                    if (symbols[j] == origin) {
                        symbols[j] = current;
                    }
                }
                vsdxmf.Symbol = symbols[0];
                for (int j = 1; j < symbols.Length; j++) {
                    vsdxmf.Symbol += " ";
                    vsdxmf.Symbol += symbols[j];
                }
                Markers[i].CorrectUI();
            }
            SendMessage("替换音素成功！");
        }

        /// <summary>
        /// A null path from the dialog ends the call with nothing written.
        /// </summary>
        public void SaveToVSDXMF() {
            string filePath = FileHandle.SaveFile("请选择保存路径", "vsdxmf");
            if (filePath == null) {
                return;
            }
            VSDXMF.WriteVSDXMF(vsdxmfs, filePath);
            SendMessage("保存vsdxmf成功！");
        }

        public void SaveToOTO() {
            string filePath = FileHandle.SaveFile("请选择保存路径", "oto.ini", "ini");
            if (filePath == null) {
                return;
            }
            OTO.WriteOTO(OTO.VSDXMF2OTO(vsdxmfs), filePath);
            SendMessage("保存oto成功！");
        }

        public void ImportToVSDXMF() {
            VSDXMFTool.CoverMarkFile(vsdxmfs);
            SendMessage("导入成功！");
        }

        public void LoadAuto() {
            string filePath = FileHandle.OpenFile("请选择配置文件", Filter.INIFILTER);
            if (filePath == null) {
                return;
            }
            List<AutoMarkerBatch> autoBatch = AutoMarkerBatch.OpenAutoBatch(filePath);
            if (autoBatch == null) {
                return;
            }
            int index = 0;
            try {
                for (; index < autoBatch.Count; index++) {
                    autoBatch[index].Do(this);
                }
            } catch  {
                SendMessage("第" + (index + 1) + "行命令出错!");
            }
        }

        /// <summary>
        /// Removing shifts every later entry and marker down by one, which is why the removal loops
        /// run backward.
        /// </summary>
        public static void DeleteMarker(Marker marker) {
            vsdxmfs.Remove(marker.VSDXMF);
            Markers.Remove(marker);
            Destroy(marker.gameObject);
        }

        /// <summary>
        /// Hides the panel and stops it taking clicks without clearing anything; Show undoes this.
        /// </summary>
        public void Cancel() {
            GetComponent<CanvasGroup>().alpha = 0;
            GetComponent<CanvasGroup>().blocksRaycasts = false;
        }

        /// <summary>
        /// Hides Component.SendMessage, so inside this class the name only appends to the log.
        /// </summary>
        private void SendMessage(string text) {
            message.Add(text);
        }

        /// <summary>
        /// Wraps the text in a rich-text colour tag built from red's hex code and appends a
        /// full-width exclamation mark.
        /// </summary>
        public void SendError(string text) {
            message.Add("<color=\"#" + ColorUtility.ToHtmlStringRGB(Color.red) + "\">" + text + "！</color>");
        }

        public void Clear() {
            message.Clear();
        }
    }
}
