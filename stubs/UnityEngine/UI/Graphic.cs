// Stand-in for the game engine (UnityEngine.UI): a drawable UI element whose mesh the canvas rebuilds when dirty.
using System;
using UnityEngine.EventSystems;

namespace UnityEngine.UI
{
    /// <summary>
    /// Dirty when activated, when its colour changes, on SetVerticesDirty and when its
    /// RectTransform's size or pivot changes. At the end of each frame (Engine.RebuildCanvas) a
    /// dirty active Graphic gets OnPopulateMesh with its own VertexHelper, cleared first;
    /// the result stays readable in BuiltMesh.
    /// </summary>
    [RequireComponent(typeof(RectTransform))]
    public abstract class Graphic : UIBehaviour
    {
        [SerializeField]
        private Color m_Color = Color.white;
        [NonSerialized]
        internal bool m_Dirty = true;
        [NonSerialized]
        private VertexHelper m_Mesh = new VertexHelper();

        public virtual Color color
        {
            get => m_Color;
            set
            {
                if (m_Color.Equals(value))
                {
                    return;
                }
                m_Color = value;
                SetVerticesDirty();
            }
        }

        public RectTransform rectTransform => transform as RectTransform;

        /// <summary>Stand-in: the mesh of the last rebuild.</summary>
        public VertexHelper BuiltMesh => m_Mesh;

        public virtual void SetVerticesDirty()
        {
            m_Dirty = true;
        }

        /// <summary>Default mesh: one quad over the rect in the graphic's colour.</summary>
        protected virtual void OnPopulateMesh(VertexHelper vh)
        {
            vh.Clear();
            Rect r = rectTransform != null ? rectTransform.rect : new Rect(0, 0, 0, 0);
            AddQuad(vh, r.xMin, r.yMin, r.xMax, r.yMax, color);
        }

        internal static void AddQuad(VertexHelper vh, float x0, float y0, float x1, float y1, Color32 c)
        {
            int start = vh.currentVertCount;
            vh.AddVert(new Vector3(x0, y0), c, new Vector2(0, 0));
            vh.AddVert(new Vector3(x0, y1), c, new Vector2(0, 1));
            vh.AddVert(new Vector3(x1, y1), c, new Vector2(1, 1));
            vh.AddVert(new Vector3(x1, y0), c, new Vector2(1, 0));
            vh.AddTriangle(start, start + 1, start + 2);
            vh.AddTriangle(start + 2, start + 3, start);
        }

        internal void Rebuild()
        {
            m_Dirty = false;
            m_Mesh.Clear();
            RectTransform rt = rectTransform;
            if (rt != null && rt.rect.width >= 0 && rt.rect.height >= 0)
            {
                OnPopulateMesh(m_Mesh);
            }
        }
    }

    public abstract class MaskableGraphic : Graphic
    {
    }
}
