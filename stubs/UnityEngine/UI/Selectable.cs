// Stand-in for the game engine (UnityEngine.UI): the base of the interactive UI controls.
using UnityEngine.EventSystems;

namespace UnityEngine.UI
{
    [RequireComponent(typeof(RectTransform))]
    public class Selectable : UIBehaviour, IPointerDownHandler
    {
        /// <summary>A control takes the press itself, so a parent's pointer handlers don't get it.</summary>
        public virtual void OnPointerDown(PointerEventData eventData)
        {
        }

        /// <summary>True for a left-button event on an active control.</summary>
        protected bool Accepts(PointerEventData eventData)
        {
            return eventData.button == PointerEventData.InputButton.Left && IsActive();
        }
    }
}
