// Stand-in for TMPro.TextMeshProUGUI (TextMesh Pro): the TextMesh Pro text of a UI canvas.
namespace TMPro
{
    public class TextMeshProUGUI : TMP_Text
    {
    }
}
