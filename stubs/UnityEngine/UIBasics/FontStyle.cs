// Stand-in for UnityEngine.FontStyle (Unity engine): style of a legacy text.
namespace UnityEngine
{
    public enum FontStyle
    {
        Normal = 0,
        Bold = 1,
        Italic = 2,
        BoldAndItalic = 3
    }
}
