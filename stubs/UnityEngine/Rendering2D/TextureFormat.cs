// Stand-in for UnityEngine.TextureFormat (Unity engine): pixel formats a texture can be created with.
namespace UnityEngine
{
    public enum TextureFormat
    {
        RGBA32 = 4,
    }
}
