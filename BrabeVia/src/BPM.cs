/*
 * Shows one tempo entry's bpm with two decimals, so 120 reads "120.00". Double presses go to the
 * shared static VSEditor: a left double press edits the tempo and a right one deletes it.
 */
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.EventSystems;

namespace BrabeVia
{
    public class BPM : MonoBehaviour, IPointerDownHandler
    {
        public static VSEditor VSEditor;
        public Tempo Tempo;

        private void Start()
        {

        }

        private void Update()
        {

        }

        public void SetBPM()
        {
            transform.Find("Text").GetComponent<Text>().text = Tempo.bpm.ToString("F2");
        }

        /// <summary>
        /// A double press is two presses of any buttons less than 0.5 s apart, and the second press
        /// decides the action; -0.5 keeps the first press from qualifying.
        /// </summary>
        private float LastClickTime = -0.50f;

        public void OnPointerDown(PointerEventData eventData)
        {
            switch (eventData.button)
            {
                case PointerEventData.InputButton.Left:
                    if (Time.realtimeSinceStartup - LastClickTime < 0.5f)
                    {
                        VSEditor.EditTempo(this);
                    }
                    break;

                case PointerEventData.InputButton.Right:
                    if (Time.realtimeSinceStartup - LastClickTime < 0.5f)
                    {
                        VSEditor.DeleteBPM(this);
                    }
                    break;
            }
            LastClickTime = Time.realtimeSinceStartup;
        }
    }
}
