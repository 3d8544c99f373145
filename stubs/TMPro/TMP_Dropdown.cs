// Stand-in for TMPro.TMP_Dropdown (TextMesh Pro): a dropdown list that can be opened and closed. Nothing is drawn, so
// the list shows nowhere.
using UnityEngine.UI;

namespace TMPro
{
    public class TMP_Dropdown : Selectable
    {
        public void Show()
        {
        }

        public void Hide()
        {
        }
    }
}
