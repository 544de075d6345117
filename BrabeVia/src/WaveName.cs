using UnityEngine;
using UnityEngine.UI;
using UnityEngine.EventSystems;

namespace BrabeVia
{
    /// <summary>
    /// One row of the wave list. A click puts its name into the search field, applies it through
    /// OnEndSearch and closes the list.
    /// </summary>
    public class WaveName : MonoBehaviour, IPointerClickHandler
    {
        public static IWaveSearchTool WaveSearchTool;
        public Text text;

        public string Text
        {
            get => text.text;
            set => text.text = value;
        }

        public void OnPointerClick(PointerEventData eventData)
        {
            if (eventData.button == PointerEventData.InputButton.Left)
            {
                WaveSearchTool.SearchInput.text = Text;
                WaveSearchTool.OnEndSearch();
                WaveSearchTool.WaveListGameObject.SetActive(false);
            }
        }
    }
}
