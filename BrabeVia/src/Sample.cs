/*
 * Handles a click on a sample entry in the piano window by recording it as PianoWindow.EditSample
 * and opening one of two editors. A click left of the object's pivot opens the sample dropdown
 * under this entry, preselected to the entry's current sample. Any other click places the symbol
 * input field over the symbol text and focuses it.
 */
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.EventSystems;

namespace BrabeVia
{
    public class Sample : MonoBehaviour, IPointerDownHandler
    {
        public Text SymbolText;
        public Text SampleText;
        public NoteTrackWaveRender.CURMove Connect;
        public static PianoWindow PianoWindow;
        public void OnPointerDown(PointerEventData eventData)
        {
            PianoWindow.EditSample = this;
            if (eventData.position.x < transform.position.x)
            {
                Vector2 position = PianoWindow.SampleList.anchoredPosition;
                // The anchored position is read before reparenting and written back afterwards, so
                // the list keeps the same offset relative to its new parent.
                PianoWindow.SampleList.SetParent(transform);
                PianoWindow.SampleList.anchoredPosition = position;
                PianoWindow.isSampleUser = false;
                PianoWindow.SampleChoose.value = VSEditor.EditTrack.Singer.samples.IndexOf(Connect.sample);
                PianoWindow.isSampleUser = true;
                PianoWindow.SampleList.gameObject.SetActive(true);
                PianoWindow.SampleChoose.Show();
            }
            else
            {
                PianoWindow.SymbolInput.transform.position = SymbolText.transform.position;
                PianoWindow.SymbolInput.text = SymbolText.text == "-" ? "" : Connect.symbol;
                PianoWindow.SymbolInput.transform.SetAsLastSibling();
                PianoWindow.SymbolInput.gameObject.SetActive(true);
                PianoWindow.SymbolInput.ActivateInputField();
            }
        }

        private void Start()
        {

        }

        private void Update()
        {

        }
    }
}
