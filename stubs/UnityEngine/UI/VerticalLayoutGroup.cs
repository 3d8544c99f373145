// Stand-in for UnityEngine.UI.VerticalLayoutGroup (Unity UI): places its children in a column, top to bottom.
namespace UnityEngine.UI
{
    public class VerticalLayoutGroup : HorizontalOrVerticalLayoutGroup
    {
        internal override int MainAxis => 1;
    }
}
