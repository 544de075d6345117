/*
 * Drives one track's header panel, showing the track's name, gain and pan. A double click on one
 * of those labels opens an inline InputField, and that field's end handler writes the value back
 * and hides the field. Slider change handlers refresh the labels and redraw the views whose
 * waveforms depend on gain. Holding C while pressing selects this panel for the singer color
 * dialog instead.
 */
using System;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

namespace BrabeVia
{
    public class TrackPanel : MonoBehaviour, IPointerDownHandler
    {
        public Track Track;
        public Text TrackName;
        public InputField NameInput;
        public Image Self;
        public Image Back;
        public Image Head;
        public Slider GainSlider;
        public Slider PanSlider;
        public InputField GainInput;
        public InputField PanInput;
        public Text GainText;
        public Text PanText;
        public Image GainFill;
        public Toggle Mute;
        public Toggle Solo;
        /// <summary>
        /// Starts at -0.5 so the first press can never count as a double click, since
        /// realtimeSinceStartup is never negative.
        /// </summary>
        private float LastClickTime = -0.5f;

        public void OnNameInputEnd()
        {
            Track.Name = NameInput.text;
            TrackName.text = Track.Name;
            NameInput.gameObject.SetActive(false);
            // A note track is also listed by name in the track dropdown.
            if (Track is NoteTrack)
            {
                // Relies on the dropdown's options being in the same order as NoteTracks.
                BrabeVia.Track.VSEditor.TrackChoose.options[BrabeVia.Track.VSEditor.NoteTracks.IndexOf((NoteTrack)Track)].text = Track.Name;
                BrabeVia.Track.VSEditor.TrackChoose.RefreshShownValue();
            }
        }

        public void OnGainSliderChange()
        {
            GainText.text = Track.Gain.ToString();
            // Only the track currently being edited has its waveform shown in the note-track wave
            // view.
            if (VSEditor.EditTrack == Track)
            {
                BrabeVia.Track.VSEditor.NoteTrackWaveRender.Draw();
            }
            if (Track is MonoTrack)
            {
                Track.TrackBox.Draw();
            }
        }

        public void OnPanSliderChange()
        {
            PanText.text = Track.Pan.ToString();
        }

        public void OnGainInputEnd()
        {
            try
            {
                // Typed gain is scaled by 10 onto the slider, so 1.5 sets 15. Text that fails to
                // parse throws, and the exception is swallowed, leaving the slider unchanged. The
                // field still closes either way.
                GainSlider.value = Convert.ToSingle(GainInput.text) * 10;
            }
            catch
            {
            }
            GainInput.gameObject.SetActive(false);
        }

        public void OnPanInputEnd()
        {
            try
            {
                // Typed pan is scaled by 100 onto the slider, so 0.25 sets 25. Unparsable text
                // leaves the slider as it was.
                PanSlider.value = Convert.ToSingle(PanInput.text) * 100;
            }
            catch
            {
            }
            PanInput.gameObject.SetActive(false);
        }

        public void OnPointerDown(PointerEventData eventData)
        {
            // Returns before LastClickTime is updated, so a C-press never starts a double click.
            if (Input.GetKey(KeyCode.C))
            {
                VSEditor.EditTrackPanel = this;
                BrabeVia.Track.VSEditor.SingerColor.SetActive(true);
                return;
            }
            // Two presses within half a second count as a double click; the label under the
            // pointer decides which field opens.
            if (Time.realtimeSinceStartup - LastClickTime < 0.5f)
            {
                if (BrabeVia.Track.VSEditor.IsIn(Input.mousePosition, TrackName.GetComponent<RectTransform>()))
                {
                    NameInput.text = Track.Name;
                    NameInput.gameObject.SetActive(true);
                    NameInput.ActivateInputField();
                }
                else if (BrabeVia.Track.VSEditor.IsIn(Input.mousePosition, GainText.GetComponent<RectTransform>()))
                {
                    GainInput.text = GainText.text;
                    GainInput.gameObject.SetActive(true);
                    GainInput.ActivateInputField();
                }
                else if (BrabeVia.Track.VSEditor.IsIn(Input.mousePosition, PanText.GetComponent<RectTransform>()))
                {
                    PanInput.text = PanText.text;
                    PanInput.gameObject.SetActive(true);
                    PanInput.ActivateInputField();
                }
            }
            // Recorded for every press outside the C branch, whether or not it opened a field.
            LastClickTime = Time.realtimeSinceStartup;
        }

        private void Start()
        {
        }

        private void Update()
        {
        }
    }
}
