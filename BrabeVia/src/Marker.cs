/*
 * Links a UI marker to a VSDXMF entry, so editing the symbol field updates the entry and colours
 * the display to flag problems. OnInputEnd either removes the marker through OTOConverter or
 * writes the new symbol back and calls CorrectUI. CorrectUI rebuilds the labels from VSDXMF and
 * checks them against VSDXMFTool's wave name and LSD symbol lists.
 */
using UnityEngine;
using UnityEngine.UI;

namespace BrabeVia {
    public class Marker : MonoBehaviour {
        public VSDXMF VSDXMF;
        public InputField Symbol;
        public Text InputText;
        public Text Info;
        public Image Back;
        void Start() {
        }
        void Update() {

        }
        /// <summary>
        /// An empty field deletes the marker. Otherwise the entry is updated first, so CorrectUI
        /// shows the stored value.
        /// </summary>
        public void OnInputEnd() {
            if (Symbol.text == "") {
                OTOConverter.DeleteMarker(this);
            } else {
                VSDXMF.Symbol = Symbol.text;
                CorrectUI();
            }
        }
        public void CorrectUI() {
            Symbol.text = VSDXMF.Symbol;
            // Gives a comma-separated line such as "a.wav,10,20,30,40,5", in the order FileName,
            // CP, PP, SP, EP, Overlap.
            Info.text = VSDXMF.FileName + ","
                + System.Convert.ToString(VSDXMF.CP) + ","
                + System.Convert.ToString(VSDXMF.PP) + ","
                + System.Convert.ToString(VSDXMF.SP) + ","
                + System.Convert.ToString(VSDXMF.EP) + ","
                + System.Convert.ToString(VSDXMF.Overlap);
            // Red marks a file name that is not among the known wave names.
            if (VSDXMFTool.WaveNames.Contains(VSDXMF.FileName)) {
                Info.color = Color.black;
            } else {
                Info.color = Color.red;
            }

            // A valid symbol needs a space, and its first two space-separated parts must both be
            // in LSD.Symbols. Any parts after those two go unchecked, and "a  b" gives an empty
            // second part.
            if (VSDXMF.Symbol.Contains(" ")) {
                string[] symbols = VSDXMF.Symbol.Split(' ');
                int i = VSDXMFTool.LSD.Symbols.IndexOf(symbols[0]);
                int j = VSDXMFTool.LSD.Symbols.IndexOf(symbols[1]);
                if (i >= 0 && i < VSDXMFTool.LSD.Symbols.Count && j >= 0 && j < VSDXMFTool.LSD.Symbols.Count) {
                    InputText.color = Color.black;
                } else {
                    InputText.color = Color.red;
                }
            } else {
                InputText.color = Color.red;
            }
        }
    }
}
