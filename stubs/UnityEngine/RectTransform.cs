// Stand-in for the game engine (UnityEngine): a UI Transform with size, anchors and pivot.
using UnityEngine.UI;

namespace UnityEngine
{
    /// <summary>
    /// Simplified layout: anchoredPosition is the local position (x, y) and the size is sizeDelta,
    /// whatever the anchors. rect is in local space around the pivot. A size or pivot change marks
    /// the Graphics on the same object dirty.
    /// </summary>
    public sealed class RectTransform : Transform
    {
        [SerializeField]
        private Vector2 m_SizeDelta = new Vector2(100, 100);
        [SerializeField]
        private Vector2 m_AnchorMax = new Vector2(0.5f, 0.5f);
        [SerializeField]
        private Vector2 m_Pivot = new Vector2(0.5f, 0.5f);

        public Vector2 anchoredPosition
        {
            get => new Vector2(m_LocalPosition.x, m_LocalPosition.y);
            set => m_LocalPosition = new Vector3(value.x, value.y, m_LocalPosition.z);
        }

        public Vector2 sizeDelta
        {
            get => m_SizeDelta;
            set => SetAndDirty(ref m_SizeDelta, value);
        }

        public Vector2 anchorMax
        {
            get => m_AnchorMax;
            set => SetAndDirty(ref m_AnchorMax, value);
        }

        public Vector2 pivot
        {
            get => m_Pivot;
            set => SetAndDirty(ref m_Pivot, value);
        }

        public Rect rect => new Rect(-m_Pivot.x * m_SizeDelta.x, -m_Pivot.y * m_SizeDelta.y, m_SizeDelta.x, m_SizeDelta.y);

        private void SetAndDirty(ref Vector2 field, Vector2 value)
        {
            if (field.Equals(value))
            {
                return;
            }
            field = value;
            if (m_GameObject != null)
            {
                foreach (Graphic graphic in m_GameObject.GetComponents<Graphic>())
                {
                    graphic.SetVerticesDirty();
                }
            }
        }
    }
}
