// Stand-in for TMPro.TMP_LinkInfo (TextMesh Pro): one <link="id">text</link> of a text: its id and where its text
// lies among the visible characters.
namespace TMPro
{
    public struct TMP_LinkInfo
    {
        public int linkTextfirstCharacterIndex;
        public int linkTextLength;

        internal string linkId;

        public string GetLinkID()
        {
            return linkId ?? string.Empty;
        }
    }
}
