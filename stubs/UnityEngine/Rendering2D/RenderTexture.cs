// Stand-in for UnityEngine.RenderTexture (Unity engine): holds its size; nothing is allocated, so Release frees nothing.
namespace UnityEngine
{
    public class RenderTexture : Texture
    {
        public RenderTexture(int width, int height, int depth)
        {
            _width = width;
            _height = height;
        }

        public void Release()
        {
        }
    }
}
