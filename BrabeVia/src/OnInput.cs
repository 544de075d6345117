/*
 * Keeps the shared IInput's IsInput flag set while this InputField has focus, and clears it when
 * editing ends.
 */
using UnityEngine;
using UnityEngine.UI;

namespace BrabeVia {
    [RequireComponent(typeof(InputField))]
    public class OnInput : MonoBehaviour {
        private InputField InputField => GetComponent<InputField>();
        public static IInput Input;

        void Awake() {
            InputField.onEndEdit.AddListener(OnEndEdit);
        }

        private void Update() {
            if (InputField.isFocused) {
                // Reasserted every frame while focus lasts.
                Input.IsInput = true;
            }
        }

        public void OnEndEdit(string value) {
            Input.IsInput = false;
        }
    }
}
