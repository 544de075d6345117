using UnityEngine;
using UnityEngine.UI;
using UnityEngine.EventSystems;

namespace BrabeVia
{
    /// <summary>
    /// One row of the marker list in VSDXTool. A click makes its entry the edited one; the edited
    /// row is drawn in the select colour, like a selected PitchSample row.
    /// </summary>
    public class Symbol : MonoBehaviour, IPointerClickHandler
    {
        public static VSDXTool VSDXTool;
        static Color SelectColor = new Color(0.5f, 0.5f, 0.5f, 1);
        Color Color = Color.white;
        bool isEdit;
        public VSDXMF VSDXMF;
        public Text text;

        public void OnPointerClick(PointerEventData eventData)
        {
            if (eventData.button == PointerEventData.InputButton.Left)
                VSDXTool.ChangeEditSymbol(this);
        }

        public void OnEdit()
        {
            // The row's own colour is kept once, so OnDeEdit can put it back.
            if (!isEdit)
                Color = GetComponent<Image>().color;
            GetComponent<Image>().color = SelectColor;
            isEdit = true;
        }

        public void OnDeEdit()
        {
            if (isEdit)
                GetComponent<Image>().color = Color;
            isEdit = false;
        }
    }
}
