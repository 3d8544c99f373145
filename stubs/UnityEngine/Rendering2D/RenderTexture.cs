// Stand-in for UnityEngine.RenderTexture (Unity engine): holds size and depth; Create/Release track whether it is created.
namespace UnityEngine
{
    public class RenderTexture : Texture
    {
        public RenderTexture(int width, int height, int depth)
        {
            _width = width;
            _height = height;
            this.depth = depth;
        }

        public int depth { get; set; }

        public bool IsCreated()
        {
            return _created;
        }

        private bool _created;

        public bool Create()
        {
            _created = true;
            return true;
        }

        public void Release()
        {
            _created = false;
        }
    }
}
