// Stand-in for UnityEngine.TextureFormat (Unity engine): pixel formats a texture can be created with.
namespace UnityEngine
{
    public enum TextureFormat
    {
        Alpha8 = 1,
        RGB24 = 3,
        RGBA32 = 4,
        ARGB32 = 5,
    }
}
