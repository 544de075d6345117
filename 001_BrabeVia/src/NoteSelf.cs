using UnityEngine;
using UnityEngine.UI;

namespace BrabeVia {
    /// <summary>
    /// Holds a note's view; Alpha reads and writes the CanvasGroup on the same object, so one must
    /// be attached.
    /// </summary>
    public class NoteSelf : MonoBehaviour {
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
    }
}
