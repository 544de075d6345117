// Stand-in for the game engine (UnityEngine.UI): the vertex and index lists a Graphic builds in OnPopulateMesh.
using System;
using System.Collections.Generic;

namespace UnityEngine.UI
{
    /// <summary>Keeps what was added; Vertices and Indices read it back (the host and tests use them).</summary>
    public class VertexHelper : IDisposable
    {
        private readonly List<UIVertex> vertices = new List<UIVertex>();
        private readonly List<int> indices = new List<int>();

        public int currentVertCount => vertices.Count;
        public int currentIndexCount => indices.Count;

        /// <summary>Stand-in: the vertices built so far.</summary>
        public IReadOnlyList<UIVertex> Vertices => vertices;

        /// <summary>Stand-in: the triangle indices built so far (three per triangle).</summary>
        public IReadOnlyList<int> Indices => indices;

        public void Clear()
        {
            vertices.Clear();
            indices.Clear();
        }

        public void AddVert(Vector3 position, Color32 color, Vector2 uv0)
        {
            vertices.Add(new UIVertex { position = position, normal = new Vector3(0, 0, -1), color = color, uv0 = uv0 });
        }

        public void AddVert(UIVertex v)
        {
            vertices.Add(v);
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

        public void PopulateUIVertex(ref UIVertex vertex, int i)
        {
            vertex = vertices[i];
        }

        public void SetUIVertex(UIVertex vertex, int i)
        {
            vertices[i] = vertex;
        }

        public void Dispose()
        {
            Clear();
        }
    }
}
