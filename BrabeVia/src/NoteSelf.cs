using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

namespace BrabeVia {
    /// <summary>
    /// Holds a note's view; Alpha reads and writes the CanvasGroup on the same object, so one must
    /// be attached. A left click selects the note (PianoWindow.SelectNote), a double click opens
    /// the lyric input over it.
    /// </summary>
    public class NoteSelf : MonoBehaviour, IPointerDownHandler {
        public static VSEditor VSEditor;
        public Note Note;
        public float Alpha {
            get => GetComponent<CanvasGroup>().alpha;
            set => GetComponent<CanvasGroup>().alpha = value;
        }

        public Image Back;
        
        private void Start() {

        }

        private void Update() {

        }

        public void OnPointerDown(PointerEventData eventData) {
            if (eventData.button != PointerEventData.InputButton.Left) {
                return;
            }
            if (eventData.clickCount == 2) {
                VSEditor.PianoWindow.EditLyric(Note);
            } else {
                VSEditor.PianoWindow.SelectNote(Note);
            }
        }
    }
}
