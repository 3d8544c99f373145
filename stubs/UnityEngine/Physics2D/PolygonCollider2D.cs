// Stand-in for UnityEngine.PolygonCollider2D (Unity 2D physics): one or more closed paths of local points.
using System.Collections.Generic;

namespace UnityEngine
{
    public class PolygonCollider2D : Collider2D
    {
        private readonly List<Vector2[]> _paths = new List<Vector2[]>
        {
            new[] { new Vector2(-0.5f, -0.5f), new Vector2(0.5f, -0.5f), new Vector2(0.5f, 0.5f), new Vector2(-0.5f, 0.5f) }
        };

        /// <summary>The first path.</summary>
        public Vector2[] points
        {
            get { return _paths.Count > 0 ? (Vector2[])_paths[0].Clone() : new Vector2[0]; }
            set
            {
                _paths.Clear();
                _paths.Add(value == null ? new Vector2[0] : (Vector2[])value.Clone());
            }
        }

        public int pathCount
        {
            get { return _paths.Count; }
            set
            {
                while (_paths.Count < value)
                {
                    _paths.Add(new Vector2[0]);
                }
                if (value >= 0 && _paths.Count > value)
                {
                    _paths.RemoveRange(value, _paths.Count - value);
                }
            }
        }

        public Vector2[] GetPath(int index)
        {
            return (Vector2[])_paths[index].Clone();
        }

        public void SetPath(int index, Vector2[] points)
        {
            pathCount = Mathf.Max(pathCount, index + 1);
            _paths[index] = points == null ? new Vector2[0] : (Vector2[])points.Clone();
        }

        internal override float CollectWorldOutline(List<Vector2> points)
        {
            foreach (var path in _paths)
            {
                foreach (var p in path)
                {
                    points.Add(WorldPoint(p));
                }
            }
            return 0f;
        }

        /// <summary>Even-odd test over all paths in local space.</summary>
        internal override bool ContainsPoint(Vector2 point)
        {
            Vector2 local = LocalPoint(point);
            bool inside = false;
            foreach (var path in _paths)
            {
                for (int i = 0, j = path.Length - 1; i < path.Length; j = i++)
                {
                    Vector2 a = path[i];
                    Vector2 b = path[j];
                    if ((a.y > local.y) != (b.y > local.y) && local.x < (b.x - a.x) * (local.y - a.y) / (b.y - a.y) + a.x)
                    {
                        inside = !inside;
                    }
                }
            }
            return inside;
        }
    }
}
