/*
 * Shows one time-signature entry as text on a child object named "Text". Double presses on it
 * become edit or delete requests sent to a VSEditor that every instance shares through a static
 * field. SetBEAT must run after Beat is assigned to refresh the label.
 */
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.EventSystems;

namespace BrabeVia
{
    public class BEAT : MonoBehaviour, IPointerDownHandler
    {
        public static VSEditor VSEditor;
        public Beat Beat;

        private void Start()
        {

        }

        private void Update()
        {

        }

        public void SetBEAT()
        {
            // Single digits are padded on the side facing the slash, so 3 and 4 show as "3 / 4"
            // and 12 and 8 as "12/ 8".
            string beatPerBar = Beat.beatPerBar.ToString();
            if(beatPerBar.Length == 1)
            {
                beatPerBar += " ";
            }
            string barDivide = Beat.barDivide.ToString();
            if (barDivide.Length == 1)
            {
                barDivide = " " + barDivide;
            }
            transform.Find("Text").GetComponent<Text>().text = beatPerBar + "/" + barDivide;
        }

        /// <summary>
        /// Starts half a second below zero, so the very first press can never count as a double
        /// press.
        /// </summary>
        private float LastClickTime = -0.50f;

        public void OnPointerDown(PointerEventData eventData)
        {
            switch (eventData.button)
            {
                case PointerEventData.InputButton.Left:
                    // Compares with the previous press of any button, because LastClickTime is
                    // updated after every press whatever the button.
                    if (Time.realtimeSinceStartup - LastClickTime < 0.5f)
                    {
                        VSEditor.EditBeat(this);
                    }
                    break;

                case PointerEventData.InputButton.Right:
                    if (Time.realtimeSinceStartup - LastClickTime < 0.5f)
                    {
                        VSEditor.DeleteBeat(this);
                    }
                    break;
            }
            LastClickTime = Time.realtimeSinceStartup;
        }
    }
}
