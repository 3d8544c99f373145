// Stand-in for TMPro.TMP_LinkInfo (TextMesh Pro): one <link="id">text</link> of a text: its id and where its text
// lies among the visible characters.
namespace TMPro
{
    public struct TMP_LinkInfo
    {
        public TMP_Text textComponent;
        public int hashCode;
        public int linkIdFirstCharacterIndex;
        public int linkIdLength;
        public int linkTextfirstCharacterIndex;
        public int linkTextLength;

        internal string linkId;
        internal string linkText;

        public string GetLinkID()
        {
            return linkId ?? string.Empty;
        }

        public string GetLinkText()
        {
            return linkText ?? string.Empty;
        }
    }
}
