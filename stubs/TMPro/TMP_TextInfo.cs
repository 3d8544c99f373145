// Stand-in for TMPro.TMP_TextInfo (TextMesh Pro): what parsing a text found: its visible characters and its links.
namespace TMPro
{
    public class TMP_TextInfo
    {
        public TMP_Text textComponent;
        public int characterCount;
        public int linkCount;
        public TMP_LinkInfo[] linkInfo = new TMP_LinkInfo[0];

        public TMP_TextInfo()
        {
        }

        public TMP_TextInfo(TMP_Text textComponent)
        {
            this.textComponent = textComponent;
        }

        /// <summary>The characters left once the rich-text tags are taken out.</summary>
        internal string parsedText = string.Empty;

        public void Clear()
        {
            characterCount = 0;
            linkCount = 0;
            linkInfo = new TMP_LinkInfo[0];
            parsedText = string.Empty;
        }
    }
}
