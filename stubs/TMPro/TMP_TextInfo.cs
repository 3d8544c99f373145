// Stand-in for TMPro.TMP_TextInfo (TextMesh Pro): what parsing a text found: how many characters show and its links.
namespace TMPro
{
    public class TMP_TextInfo
    {
        public int characterCount;
        public int linkCount;
        public TMP_LinkInfo[] linkInfo = new TMP_LinkInfo[0];
    }
}
