// Stand-in for UnityEngine.Font (Unity engine): a font asset, held by reference only.
namespace UnityEngine
{
    public sealed class Font : Object
    {
    }
}
