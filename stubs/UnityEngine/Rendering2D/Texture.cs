// Stand-in for UnityEngine.Texture (Unity engine): base of image assets; holds size and sampling settings.
namespace UnityEngine
{
    public class Texture : Object
    {
        protected int _width;
        protected int _height;

        public int width => _width;

        public int height => _height;

        public FilterMode filterMode { get; set; } = FilterMode.Bilinear;

        public TextureWrapMode wrapMode { get; set; } = TextureWrapMode.Repeat;
    }

    public enum FilterMode
    {
        Point = 0,
        Bilinear = 1,
    }

    public enum TextureWrapMode
    {
        Repeat = 0,
        Clamp = 1,
    }
}
