/*
 * Controls the UI scale through a slider whose value is an exponent of sensitivity. While
 * LeftControl, LeftShift and LeftAlt are held, the Back panel shows, and plus or minus steps the
 * slider by one. While the panel is shown, holding digit keys sets the scale factor to their
 * average. OnScaleChange applies the slider value to the canvas scaler and rescales the listed
 * components.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

namespace BrabeVia
{
    public class Scale : MonoBehaviour
    {
        public GameObject Back;
        public Slider Slider;
        public CanvasScaler CanvasScaler;
        public List<Move> Moves;
        public ColorPicker ColorPicker;
        public Function Function;
        public const float sensitivity = 1.125f;
        private bool Show = false;//Default:False

        private void Start()
        {
        }

        private void Update()
        {
            if ((Input.GetKey(KeyCode.LeftControl) && Input.GetKey(KeyCode.LeftShift) && Input.GetKey(KeyCode.LeftAlt)) || Show)
            {
                Back.SetActive(true);
                if (Input.GetKeyDown(KeyCode.Plus) || Input.GetKeyDown(KeyCode.KeypadPlus))
                {
                    ChangeScale(Slider.value + 1);
                }
                else if (Input.GetKeyDown(KeyCode.Minus) || Input.GetKeyDown(KeyCode.KeypadMinus))
                {
                    ChangeScale(Slider.value - 1);
                }
            }
            else
            {
                Back.SetActive(false);
            }
            if (Back.activeSelf)
            {
                float sum = 0; int count = 0;
                for (int i = (int)KeyCode.Alpha0; i <= (int)KeyCode.Alpha9; i++)
                {
                    if (Input.GetKey((KeyCode)i))
                    {
                        sum += i - (int)KeyCode.Alpha0;
                        count++;
                    }
                }
                if (count != 0)
                {
                    // The log undoes the power in OnScaleChange: holding 2 and 4 averages to 3,
                    // which gives a slider value near 9.33 and a scale factor of 3.
                    ChangeScale(Mathf.Log(sum / count, sensitivity));
                }
            }
        }

        public void OnScaleChange()
        {
            // A slider value of 0 gives a factor of 1, and each step of 1 multiplies it by 1.125.
            CanvasScaler.scaleFactor = Mathf.Pow(sensitivity, Slider.value);
            foreach (Move move in Moves)
            {
                move.ReScale();
            }
            ColorPicker.ReScale();
            Function.ReScale();
        }
        private void ChangeScale(float scale)
        {
            Slider.value = scale;
            // Marking the scale as user-chosen stops Setting.SetSetting from replacing it with a
            // DPI-based value on the next load.
            VSEditor.ScaleByUser = true;
        }
    }
}
