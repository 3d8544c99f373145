// Stand-in for UnityEngine.SpriteRenderer (Unity engine): holds the sprite, tint and flips; its bounds are the
// sprite's (flipped) carried through the transform.
namespace UnityEngine
{
    public class SpriteRenderer : Renderer
    {
        public Sprite sprite { get; set; }

        public Color color { get; set; } = Color.white;

        public bool flipX { get; set; }

        public bool flipY { get; set; }

        public override Bounds localBounds
        {
            get
            {
                if (sprite == null)
                {
                    return new Bounds(Vector3.zero, Vector3.zero);
                }
                Bounds b = sprite.bounds;
                Vector3 center = b.center;
                if (flipX)
                {
                    center.x = -center.x;
                }
                if (flipY)
                {
                    center.y = -center.y;
                }
                return new Bounds(center, b.size);
            }
        }
    }
}
