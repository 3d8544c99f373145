// Stand-in for UnityEngine.UI.VertexHelper (Unity UI): the vertex and triangle lists a graphic fills when its mesh is
// rebuilt. The lists are real; nothing is uploaded or drawn.
using System;
using System.Collections.Generic;

namespace UnityEngine.UI
{
    public class VertexHelper : IDisposable
    {
        private readonly List<Vector3> _positions = new List<Vector3>();
        private readonly List<Color32> _colors = new List<Color32>();
        private readonly List<Vector2> _uv0 = new List<Vector2>();
        private readonly List<int> _indices = new List<int>();

        public int currentVertCount => _positions.Count;

        public int currentIndexCount => _indices.Count;

        /// <summary>The vertex positions added so far.</summary>
        internal IReadOnlyList<Vector3> positions => _positions;

        /// <summary>The vertex colours added so far.</summary>
        internal IReadOnlyList<Color32> colors => _colors;

        /// <summary>The first texture coordinates added so far.</summary>
        internal IReadOnlyList<Vector2> uv0 => _uv0;

        /// <summary>The triangle indices added so far, three per triangle.</summary>
        internal IReadOnlyList<int> indices => _indices;

        public void Clear()
        {
            _positions.Clear();
            _colors.Clear();
            _uv0.Clear();
            _indices.Clear();
        }

        public void AddVert(Vector3 position, Color32 color, Vector2 uv0)
        {
            _positions.Add(position);
            _colors.Add(color);
            _uv0.Add(uv0);
        }

        public void AddTriangle(int idx0, int idx1, int idx2)
        {
            _indices.Add(idx0);
            _indices.Add(idx1);
            _indices.Add(idx2);
        }

        public void Dispose()
        {
            Clear();
        }
    }
}
