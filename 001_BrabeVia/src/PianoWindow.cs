using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

namespace BrabeVia
{
    /// <summary>
    /// 钢琴窗：the piano roll's parameter lanes, overlays and the sample/symbol editors of the
    /// syllable boundaries.
    /// </summary>
    public class PianoWindow : MonoBehaviour
    {
        public DYN DYN;
        public STR STR;
        public BRI BRI;
        public VOC VOC;
        public BRE BRE;
        public GEN GEN;
        public GWL GWL;
        public XSY XSY;
        public PIT PIT;
        public CUR CUR;
        public Anchor Anchor;

        /// <summary>
        /// Notes shown as half-transparent previews, kept sorted by pos (PianoWindowRender.DrawPreviewNotes).
        /// </summary>
        public List<NoteView> PreviewNotes = new List<NoteView>();

        /// <summary>
        /// The boundary cell the sample list or the symbol input writes back to.
        /// </summary>
        public Sample EditSample;
        public Dropdown SampleChoose;
        public RectTransform SampleList;
        public InputField SymbolInput;
        /// <summary>
        /// False while code sets SampleChoose.value, so the change is not taken as a pick.
        /// </summary>
        public bool isSampleUser = true;
    }
}
