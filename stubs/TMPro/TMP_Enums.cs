// Stand-in for the enums of TMPro (TextMesh Pro): font styles, alignment, overflow and atlas population modes.
using System;

namespace TMPro
{
    [Flags]
    public enum FontStyles
    {
        Normal = 0x0,
        Strikethrough = 0x40
    }

    public enum TextAlignmentOptions
    {
        TopLeft = 257,
        Left = 513,
        Center = 514
    }

    public enum TextOverflowModes
    {
        Overflow = 0,
        Ellipsis = 1
    }

    public enum AtlasPopulationMode
    {
        Static = 0,
        Dynamic = 1
    }
}
