/*
 * Lets the user drag a divider to resize a wave file panel against a wave edit panel. The file
 * panel width is clamped between 20 pixels and 20 pixels less than the screen width. Hover and
 * drag flags decide when the stretch cursor goes back to the default, and
 * VSDXTool.OnEditWidthChange runs once on each release rather than on every drag frame.
 */
using UnityEngine;
using UnityEngine.EventSystems;

namespace BrabeVia
{
    public class HorizontalMove : MonoBehaviour, IDragHandler, IEventSystemHandler, IPointerEnterHandler, IPointerExitHandler, IPointerDownHandler, IPointerUpHandler
    {
        public RectTransform WaveEidtWindow;
        public RectTransform WaveFileWindow;
        public static VSDXTool VSDXTool;
        private bool IsHover;
        private bool IsMoving;
        private float DragX;

        public float WaveFileWindowWidth
        {
            get { return WaveFileWindow.rect.width; }
            // The two sizeDelta values move in opposite directions, so the width the file panel
            // gains is taken from the edit panel.
            set
            {
                WaveFileWindow.sizeDelta = new Vector2(value, 0);
                WaveEidtWindow.sizeDelta = new Vector2(-value, 0);
            }
        }

        public void OnDrag(PointerEventData eventData)
        {
            WaveFileWindowWidth = VSMath.LimitRange(DragX - Input.mousePosition.x,20,Screen.width - 20);
            // The handle sits at the file panel's left edge, measured from the right side of the
            // screen.
            transform.position = new Vector2(Screen.width - WaveFileWindowWidth, 0);
        }

        public void OnPointerDown(PointerEventData eventData)
        {
            // DragX holds the mouse x plus the current width, so during the drag the width is
            // DragX minus mouse x. Example: width 300 pressed at x 900 gives DragX 1200, and
            // moving to x 800 gives width 400.
            DragX = Input.mousePosition.x + WaveFileWindowWidth;
            IsMoving = true;
        }

        public void OnPointerUp(PointerEventData eventData)
        {
            if (!IsHover)
            {
                Cursor.SetCursor(VSDXTool.DefaultCursor, Vector2.zero, CursorMode.ForceSoftware);
            }
            IsMoving = false;
            VSDXTool.OnEditWidthChange();
        }

        public void OnPointerEnter(PointerEventData eventData)
        {
            IsHover = true;
            Cursor.SetCursor(VSDXTool.StretchCursor, new Vector2(10, 10), CursorMode.ForceSoftware);
        }

        public void OnPointerExit(PointerEventData eventData)
        {
            // While a drag is running, leaving the handle keeps the stretch cursor; OnPointerUp
            // restores the default cursor if the pointer is no longer over the handle.
            if (!IsMoving)
            {
                Cursor.SetCursor(VSDXTool.DefaultCursor, Vector2.zero, CursorMode.ForceSoftware);
            }
            IsHover = false;
        }

        private void Start()
        {
            
        }
        private void Update()
        {
            
        }
    }
}
