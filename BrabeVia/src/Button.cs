/*
 * A menu entry that highlights while hovered and opens its submenu while hovered. On press it
 * fires its click event and then closes the chain of menus it sits in. It expects to be a child of
 * a panel whose parent is either a Toggle or another Button.
 */
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.EventSystems;

namespace BrabeVia
{
    public class Button : MonoBehaviour, IPointerEnterHandler, IPointerExitHandler, IPointerDownHandler
    {
        [System.Serializable]
        public class ButtonClickedEvent : UnityEngine.Events.UnityEvent { }

        [SerializeField]
        private ButtonClickedEvent m_OnClick;

        public Color Color;
        public Color HighLightColor;

        public Color TextColor;
        public Color TextHighLightColor;

        [SerializeField]
        private Image image;
        [SerializeField]
        private Text buttonName;
        [SerializeField]
        private Text fastKey;
        [SerializeField]
        private GameObject childMenu;

        /// <summary>
        /// image, buttonName and fastKey must be assigned in the inspector, because all three are
        /// recolored here and on every hover change.
        /// </summary>
        void Awake()
        {
            image.color = Color;
            buttonName.color = TextColor;
            fastKey.color = TextColor;
        }

        public void OnPointerDown(PointerEventData eventData)
        {
            m_OnClick.Invoke();
            OnClick(true);
        }

        public void OnPointerEnter(PointerEventData eventData)
        {
            image.color = HighLightColor;
            buttonName.color = TextHighLightColor;
            fastKey.color = TextHighLightColor;
            if (childMenu)
            {
                childMenu.SetActive(true);
            }
        }

        public void OnPointerExit(PointerEventData eventData)
        {
            DeHover();
            if (childMenu)
            {
                childMenu.SetActive(false);
            }
        }

        private void DeHover()
        {
            image.color = Color;
            buttonName.color = TextColor;
            fastKey.color = TextColor;
        }

        /// <summary>
        /// A direct press on an entry that has a submenu leaves the menu open; the recursive call
        /// passes false so that parent entries skip this check.
        /// </summary>
        private void OnClick(bool click)
        {
            if (childMenu && click)
            {
                return;
            }

            GameObject panel = transform.parent.gameObject;
            GameObject grandparent = panel.transform.parent.gameObject;
            // A Toggle above the panel is switched off instead of the panel being hidden directly.
            // Otherwise the panel is hidden and the close moves up to the Button that opened it,
            // and from there further up the chain.
            if (grandparent.GetComponent<Toggle>())
            {
                grandparent.GetComponent<Toggle>().isOn = false;
            }
            else
            {
                panel.SetActive(false);
                if (grandparent.GetComponent<Button>())
                {
                    grandparent.GetComponent<Button>().OnClick(false);
                }
            }

            // Resets the colors, which would otherwise stay highlighted until the panel is shown
            // again.
            DeHover();
        }
    }
}
