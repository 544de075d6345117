// Stand-in for the game engine (UnityEngine.UI): the vertex and index lists a Graphic builds in OnPopulateMesh.
using System.Collections.Generic;

namespace UnityEngine.UI
{
    /// <summary>Keeps what was added; Vertices reads it back (the tests use it).</summary>
    public class VertexHelper
    {
        private readonly List<UIVertex> vertices = new List<UIVertex>();
        private readonly List<int> indices = new List<int>();

        public int currentVertCount => vertices.Count;

        /// <summary>Stand-in: the vertices built so far.</summary>
        public IReadOnlyList<UIVertex> Vertices => vertices;

        public void Clear()
        {
            vertices.Clear();
            indices.Clear();
        }

        public void AddVert(Vector3 position, Color32 color, Vector2 uv0)
        {
            vertices.Add(new UIVertex { position = position, color = color });
        }

        public void AddTriangle(int idx0, int idx1, int idx2)
        {
            indices.Add(idx0);
            indices.Add(idx1);
            indices.Add(idx2);
        }

        /// <summary>Four vertices and the two triangles (0,1,2) and (2,3,0) of the quad.</summary>
        public void AddUIVertexQuad(UIVertex[] verts)
        {
            int start = vertices.Count;
            for (int i = 0; i < 4; i++)
            {
                vertices.Add(verts[i]);
            }
            AddTriangle(start, start + 1, start + 2);
            AddTriangle(start + 2, start + 3, start);
        }
    }
}
