// Stand-in for UnityEngine.SpriteRenderer (Unity engine): holds the sprite, tint, flips and size; its bounds are the
// sprite's (flipped) carried through the transform.
namespace UnityEngine
{
    public class SpriteRenderer : Renderer
    {
        private Sprite _sprite;
        private Vector2? _size;

        public Sprite sprite
        {
            get { return _sprite; }
            set { _sprite = value; }
        }

        public Color color { get; set; } = Color.white;

        public bool flipX { get; set; }

        public bool flipY { get; set; }

        /// <summary>Size in units: the sprite's size unless set.</summary>
        public Vector2 size
        {
            get
            {
                if (_size.HasValue)
                {
                    return _size.Value;
                }
                return _sprite != null ? (Vector2)_sprite.bounds.size : Vector2.zero;
            }
            set { _size = value; }
        }

        public override Bounds localBounds
        {
            get
            {
                if (_sprite == null)
                {
                    return new Bounds(Vector3.zero, Vector3.zero);
                }
                Bounds b = _sprite.bounds;
                Vector3 center = b.center;
                if (flipX)
                {
                    center.x = -center.x;
                }
                if (flipY)
                {
                    center.y = -center.y;
                }
                Vector2 s = size;
                return new Bounds(center, new Vector3(s.x, s.y, 0f));
            }
        }
    }
}
