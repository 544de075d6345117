using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

namespace BrabeVia
{
    /// <summary>
    /// The editor's function area (menus, tool buttons, parameter buttons and sliders). Holds the
    /// graphics each theme colour applies to; ColorSetting saves the first graphic of each list, so
    /// every list needs at least one entry.
    /// </summary>
    public class Function : MonoBehaviour
    {
        public VSEditor VSEditor;
        public Graphic Line;
        public List<Graphic> Back;
        public List<Graphic> Text;
        public List<Graphic> Button;
        public List<Graphic> ButtonHighLight;
        public List<Graphic> ButtonBack;
        public List<Graphic> ParameterButton;
        public List<Graphic> ParameterText;
        public List<Graphic> SliderBack;
        public List<Graphic> SliderFrame;
        public List<Graphic> SliderHandle;

        /// <summary>
        /// Called by Scale after the canvas scale factor changes. The piano roll, the track window
        /// and the time axis snap their line widths to whole device pixels through the scale
        /// factor, so their meshes are rebuilt here. Before the first project is shown (the scale
        /// is set while the settings load) there is nothing drawn yet.
        /// </summary>
        public void ReScale()
        {
            if (VSEditor.EditProject == null)
            {
                return;
            }
            VSEditor.PianoWindowRender.Draw();
            VSEditor.TrackWindowRender.Draw();
            VSEditor.TrackAxisRender.Draw();
        }

        public void SetLine(Color color)
        {
            Line.color = color;
        }
        public void SetBack(Color color)
        {
            SetColors(Back, color);
        }
        public void SetText(Color color)
        {
            SetColors(Text, color);
        }
        public void SetButton(Color color)
        {
            SetColors(Button, color);
        }
        public void SetButtonHighLight(Color color)
        {
            SetColors(ButtonHighLight, color);
        }
        public void SetButtonBack(Color color)
        {
            SetColors(ButtonBack, color);
        }
        public void SetParameterButton(Color color)
        {
            SetColors(ParameterButton, color);
        }
        public void SetParameterText(Color color)
        {
            SetColors(ParameterText, color);
        }
        public void SetSliderBack(Color color)
        {
            SetColors(SliderBack, color);
        }
        public void SetSliderFrame(Color color)
        {
            SetColors(SliderFrame, color);
        }
        public void SetSliderHandle(Color color)
        {
            SetColors(SliderHandle, color);
        }

        private static void SetColors(List<Graphic> graphics, Color color)
        {
            foreach (Graphic graphic in graphics)
            {
                graphic.color = color;
            }
        }
    }
}
