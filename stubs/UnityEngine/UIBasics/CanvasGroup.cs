// Stand-in for UnityEngine.CanvasGroup (Unity engine UI module): alpha, interactable and blocksRaycasts for a UI subtree.
// A group that does not block raycasts stops pointer events for everything under it; ignoreParentGroups ends the
// walk up the hierarchy.
namespace UnityEngine
{
    public sealed class CanvasGroup : Behaviour
    {
        [SerializeField] private float m_Alpha = 1f;
        [SerializeField] private bool m_Interactable = true;
        [SerializeField] private bool m_BlocksRaycasts = true;
        [SerializeField] private bool m_IgnoreParentGroups;

        public float alpha
        {
            get { return m_Alpha; }
            set { m_Alpha = Mathf.Clamp01(value); }
        }

        public bool interactable
        {
            get { return m_Interactable; }
            set { m_Interactable = value; }
        }

        public bool blocksRaycasts
        {
            get { return m_BlocksRaycasts; }
            set { m_BlocksRaycasts = value; }
        }

        public bool ignoreParentGroups => m_IgnoreParentGroups;

        /// <summary>Whether the enabled groups on the object and its parents let pointer events reach it.</summary>
        internal static bool AllowsRaycasts(GameObject go)
        {
            return Walk(go, g => g.blocksRaycasts);
        }

        /// <summary>Whether the enabled groups on the object and its parents let it be interacted with.</summary>
        internal static bool AllowsInteraction(GameObject go)
        {
            return Walk(go, g => g.interactable);
        }

        private static bool Walk(GameObject go, System.Func<CanvasGroup, bool> allows)
        {
            if (go == null)
            {
                return false;
            }
            for (var t = go.transform; t != null; t = t.parent)
            {
                bool stop = false;
                foreach (var group in t.GetComponents<CanvasGroup>())
                {
                    if (!group.enabled)
                    {
                        continue;
                    }
                    if (!allows(group))
                    {
                        return false;
                    }
                    stop |= group.ignoreParentGroups;
                }
                if (stop)
                {
                    break;
                }
            }
            return true;
        }
    }
}
