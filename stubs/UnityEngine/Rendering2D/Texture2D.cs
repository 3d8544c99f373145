// Stand-in for UnityEngine.Texture2D (Unity engine): a texture of a given size. Nothing reads pixels back, so the
// pixel writes and Apply() keep nothing (there is no GPU).
namespace UnityEngine
{
    public class Texture2D : Texture
    {
        public Texture2D(int width, int height)
        {
            _width = width;
            _height = height;
        }

        public Texture2D(int width, int height, TextureFormat textureFormat, bool mipChain)
            : this(width, height)
        {
        }

        public void SetPixel(int x, int y, Color color)
        {
        }

        public void SetPixels(Color[] colors)
        {
        }

        public void SetPixels32(Color32[] colors)
        {
        }

        public void Apply()
        {
        }
    }
}
