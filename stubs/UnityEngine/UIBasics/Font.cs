// Stand-in for UnityEngine.Font (Unity engine): a font asset, held by reference only.
namespace UnityEngine
{
    public sealed class Font : Object
    {
        public Font()
        {
        }

        public Font(string name)
        {
            this.name = name;
        }

        public int fontSize { get; set; }

        public bool dynamic { get; set; } = true;
    }
}
