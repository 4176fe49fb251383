// Stand-in for the game engine's UI.VertexHelper: the vertices and triangle indices a UI graphic
// builds its mesh from.
using System;
using System.Collections.Generic;

namespace UnityEngine.UI
{
    public class VertexHelper : IDisposable
    {
        private readonly List<UIVertex> vertices = new List<UIVertex>();
        private readonly List<int> indices = new List<int>();

        public int currentVertCount => vertices.Count;
        public int currentIndexCount => indices.Count;

        public void Clear()
        {
            vertices.Clear();
            indices.Clear();
        }

        public void AddUIVertexStream(List<UIVertex> verts, List<int> indices)
        {
            vertices.AddRange(verts);
            this.indices.AddRange(indices);
        }

        public void PopulateUIVertex(ref UIVertex vertex, int i)
        {
            vertex = vertices[i];
        }

        public void SetUIVertex(UIVertex vertex, int i)
        {
            vertices[i] = vertex;
        }

        /// <summary>
        /// Gives the mesh as a list of triangles: three vertices for each triangle, in index order.
        /// </summary>
        public void GetUIVertexStream(List<UIVertex> stream)
        {
            stream.Clear();
            foreach (int index in indices)
            {
                stream.Add(vertices[index]);
            }
        }

        public void Dispose()
        {
            Clear();
        }
    }
}
