/*
 * Makes a UI element draggable, with optional limits on where it can go. A pointer-down stores the
 * offset between the element and the mouse. Each drag event then raises OnMove, whose listeners
 * pick one of the Move methods; these place the element at the mouse plus that offset, so it
 * doesn't jump to the cursor. The InRect variants clamp that target so the element's rect stays
 * inside another rect. Rect extents are turned into screen units with the root CanvasScaler's
 * scale factor, read once in Awake and again only when ReScale is called.
 */
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.Events;
using UnityEngine.UI;

namespace BrabeVia {
    public class Move : MonoBehaviour, IPointerDownHandler, IDragHandler {
        private Vector3 Offset;
        public UnityEvent OnMove;
        private RectTransform Self;
        private float scale;

        private void Awake() {
            Self = GetComponent<RectTransform>();
            ReScale();
        }

        public void OnPointerDown(PointerEventData eventData) {
            // Taken at press time so the grab point stays under the cursor for the whole drag.
            Offset = transform.position - Input.mousePosition;
        }

        public void OnDrag(PointerEventData eventData) {
            OnMove.Invoke();
        }

        public void MoveXY() {
            transform.position = Input.mousePosition + Offset;
        }
        public void MoveX() {
            transform.position = new Vector2(Input.mousePosition.x + Offset.x, transform.position.y);
        }
        public void MoveY() {
            transform.position = new Vector2(transform.position.x, Input.mousePosition.y + Offset.y);
        }
        public void MoveYInRect(RectTransform rect) {
            // The limits are the element position shifted by the gap between the two edges.
            // Example at scale 1: element y=100 with yMin=-20 (bottom at 80) and container bottom
            // at 0 gives minY=100+0-80=20, which puts the element's bottom exactly on the
            // container's bottom.
            float minY = transform.position.y + GetMinY(rect) - GetMinY(Self);
            float maxY = transform.position.y + GetMaxY(rect) - GetMaxY(Self);
            transform.position = new Vector2(transform.position.x, VSMath.LimitRange(Input.mousePosition.y + Offset.y, minY, maxY));
        }
        public void MoveXInRect(RectTransform rect) {
            float minX = transform.position.x + GetMinX(rect) - GetMinX(Self);
            float maxX = transform.position.x + GetMaxX(rect) - GetMaxX(Self);
            transform.position = new Vector2(VSMath.LimitRange(Input.mousePosition.x + Offset.x, minX, maxX), transform.position.y);
        }
        public void MoveInRect(RectTransform rect) {
            // Applies the same edge-gap limits as MoveXInRect and MoveYInRect to both axes at
            // once.
            Vector2 min = transform.position + (Vector3)GetMinPos(rect) - (Vector3)GetMinPos(Self);
            Vector2 max = transform.position + (Vector3)GetMaxPos(rect) - (Vector3)GetMaxPos(Self);
            transform.position = new Vector2(VSMath.LimitRange(Input.mousePosition.x + Offset.x, min.x, max.x), VSMath.LimitRange(Input.mousePosition.y + Offset.y, min.y, max.y));
        }

        void Start() {

        }

        void Update() {

        }

        /// <summary>
        /// Recursion reaches the top first, so this returns the highest transform (this one or an
        /// ancestor) that has a CanvasScaler, or null if none has one.
        /// </summary>
        private static Transform Root(Transform transform) {
            if (transform.parent == null) {
                if (transform.GetComponent<CanvasScaler>() != null) {
                    return transform;
                } else {
                    return null;
                }
            } else {
                Transform root = Root(transform.parent);
                if (root != null) {
                    return root;
                }
                if (transform.GetComponent<CanvasScaler>() != null) {
                    return transform;
                } else {
                    return null;
                }
            }
        }

        public Vector2 GetMaxPos(RectTransform rect) {
            // Adds the local rect extents, scaled only by the canvas factor, to the pivot's world
            // position.
            return (Vector2)rect.position + scale * rect.rect.max;
        }
        public Vector2 GetMinPos(RectTransform rect) {
            return (Vector2)rect.position + scale * rect.rect.min;
        }
        public float GetMaxX(RectTransform rect) {
            return rect.position.x + scale * rect.rect.xMax;
        }
        public float GetMinX(RectTransform rect) {
            return rect.position.x + scale * rect.rect.xMin;
        }
        public float GetMaxY(RectTransform rect) {
            return rect.position.y + scale * rect.rect.yMax;
        }
        public float GetMinY(RectTransform rect) {
            return rect.position.y + scale * rect.rect.yMin;
        }

        public void ReScale() {
            // Needs a CanvasScaler on this object or one of its ancestors. Call this again after
            // that scaler's factor changes, or the limits will use the old scale.
            scale = Root(transform).GetComponent<CanvasScaler>().scaleFactor;
        }
    }
}
