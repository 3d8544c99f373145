// Stand-in for UnityEngine.UI.VertexHelper (Unity UI): the vertices and triangles a graphic fills when its mesh is
// built. Positions and indices are kept; colours and texture coordinates are not, as nothing is drawn.
using System.Collections.Generic;

namespace UnityEngine.UI
{
    public class VertexHelper
    {
        private readonly List<Vector3> _positions = new List<Vector3>();
        private readonly List<int> _indices = new List<int>();

        public int currentVertCount => _positions.Count;

        /// <summary>The vertex positions added so far.</summary>
        internal IReadOnlyList<Vector3> positions => _positions;

        /// <summary>The triangle indices added so far, three per triangle.</summary>
        internal IReadOnlyList<int> indices => _indices;

        public void Clear()
        {
            _positions.Clear();
            _indices.Clear();
        }

        public void AddVert(Vector3 position, Color32 color, Vector2 uv0)
        {
            _positions.Add(position);
        }

        public void AddTriangle(int idx0, int idx1, int idx2)
        {
            _indices.Add(idx0);
            _indices.Add(idx1);
            _indices.Add(idx2);
        }
    }
}
