using UnityEngine;

namespace BrabeVia
{
    /// <summary>
    /// A piece of UI pinned to one point of the piano roll (a position and a key row). It lives in
    /// the non-scrolling NotesContent like the note views, so it has to be moved again after every
    /// scroll or zoom; PianoWindowRender.Draw calls CorrectUI while it is active.
    /// </summary>
    public class Anchor : MonoBehaviour
    {
        public VSEditor VSEditor;
        /// <summary>
        /// Project position the UI is pinned to.
        /// </summary>
        public float Pos;
        /// <summary>
        /// Key row (semitones, 0 = C0) the UI is pinned to.
        /// </summary>
        public float Pitch;

        /// <summary>
        /// Same placement as a note view: content x and y plus the content's scroll offset.
        /// </summary>
        public void CorrectUI()
        {
            GetComponent<RectTransform>().anchoredPosition = new Vector2(VSEditor.Pos2PianoX(Pos), VSEditor.PianoKeyHeight * Pitch) + VSEditor.PianoInterface.anchoredPosition;
        }
    }
}
