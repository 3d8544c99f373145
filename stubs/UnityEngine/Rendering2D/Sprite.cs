// Stand-in for UnityEngine.Sprite (Unity engine): a rectangle of a texture with a pivot and pixels-per-unit.
// Its one physics shape is the outline of its rect, in units relative to the pivot.
using System;
using System.Collections.Generic;

namespace UnityEngine
{
    public class Sprite : Object
    {
        private Sprite()
        {
        }

        public Texture2D texture { get; private set; }

        public Rect rect { get; private set; }

        public Rect textureRect => rect;

        /// <summary>Pivot in pixels from the bottom-left of the rect (as Unity reports it).</summary>
        public Vector2 pivot { get; private set; }

        public float pixelsPerUnit { get; private set; } = 100f;

        /// <summary>Bounds in local units around the pivot.</summary>
        public Bounds bounds
        {
            get
            {
                Vector2 size = new Vector2(rect.width / pixelsPerUnit, rect.height / pixelsPerUnit);
                Vector2 center = new Vector2((rect.width * 0.5f - pivot.x) / pixelsPerUnit, (rect.height * 0.5f - pivot.y) / pixelsPerUnit);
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
            if (texture == null)
            {
                throw new ArgumentNullException(nameof(texture));
            }
            if (pixelsPerUnit <= 0f)
            {
                throw new ArgumentException("pixelsPerUnit must be positive.");
            }
            return new Sprite
            {
                texture = texture,
                rect = rect,
                pivot = new Vector2(pivot.x * rect.width, pivot.y * rect.height),
                pixelsPerUnit = pixelsPerUnit,
                name = texture.name,
            };
        }

        public int GetPhysicsShapeCount()
        {
            return rect.width > 0f && rect.height > 0f ? 1 : 0;
        }

        public int GetPhysicsShapePointCount(int shapeIdx)
        {
            CheckShape(shapeIdx);
            return 4;
        }

        /// <summary>Fills physicsShape with the rect outline (counter-clockwise from bottom-left), in units around the pivot.</summary>
        public int GetPhysicsShape(int shapeIdx, List<Vector2> physicsShape)
        {
            CheckShape(shapeIdx);
            physicsShape.Clear();
            float left = -pivot.x / pixelsPerUnit;
            float bottom = -pivot.y / pixelsPerUnit;
            float right = (rect.width - pivot.x) / pixelsPerUnit;
            float top = (rect.height - pivot.y) / pixelsPerUnit;
            physicsShape.Add(new Vector2(left, bottom));
            physicsShape.Add(new Vector2(right, bottom));
            physicsShape.Add(new Vector2(right, top));
            physicsShape.Add(new Vector2(left, top));
            return physicsShape.Count;
        }

        private void CheckShape(int shapeIdx)
        {
            if (shapeIdx < 0 || shapeIdx >= GetPhysicsShapeCount())
            {
                throw new IndexOutOfRangeException("Sprite physics shape index out of range.");
            }
        }
    }
}
