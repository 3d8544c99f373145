// Stand-in for UnityEngine.Sprite (Unity engine): a rectangle of a texture with a pivot and pixels-per-unit.
// Its one physics shape is the outline of its rect, in units relative to the pivot.
using System.Collections.Generic;

namespace UnityEngine
{
    public class Sprite : Object
    {
        private Rect _rect;
        private Vector2 _pivot;
        private float _pixelsPerUnit;

        private Sprite()
        {
        }

        public Texture2D texture { get; private set; }

        public Rect textureRect => _rect;

        /// <summary>Bounds in local units around the pivot.</summary>
        public Bounds bounds
        {
            get
            {
                Vector2 size = new Vector2(_rect.width / _pixelsPerUnit, _rect.height / _pixelsPerUnit);
                Vector2 center = new Vector2((_rect.width * 0.5f - _pivot.x) / _pixelsPerUnit, (_rect.height * 0.5f - _pivot.y) / _pixelsPerUnit);
                return new Bounds(new Vector3(center.x, center.y, 0f), new Vector3(size.x, size.y, 0f));
            }
        }

        public static Sprite Create(Texture2D texture, Rect rect, Vector2 pivot)
        {
            return Create(texture, rect, pivot, 100f);
        }

        /// <summary>pivot is normalised (0..1) over the rect, as in Unity.</summary>
        public static Sprite Create(Texture2D texture, Rect rect, Vector2 pivot, float pixelsPerUnit)
        {
            return new Sprite
            {
                texture = texture,
                _rect = rect,
                _pivot = new Vector2(pivot.x * rect.width, pivot.y * rect.height),
                _pixelsPerUnit = pixelsPerUnit,
            };
        }

        public int GetPhysicsShapeCount()
        {
            return _rect.width > 0f && _rect.height > 0f ? 1 : 0;
        }

        /// <summary>Fills physicsShape with the rect outline (counter-clockwise from bottom-left), in units around the pivot.</summary>
        public int GetPhysicsShape(int shapeIdx, List<Vector2> physicsShape)
        {
            physicsShape.Clear();
            float left = -_pivot.x / _pixelsPerUnit;
            float bottom = -_pivot.y / _pixelsPerUnit;
            float right = (_rect.width - _pivot.x) / _pixelsPerUnit;
            float top = (_rect.height - _pivot.y) / _pixelsPerUnit;
            physicsShape.Add(new Vector2(left, bottom));
            physicsShape.Add(new Vector2(right, bottom));
            physicsShape.Add(new Vector2(right, top));
            physicsShape.Add(new Vector2(left, top));
            return physicsShape.Count;
        }
    }
}
