// Stand-in for UnityEngine.EventSystems.BaseRaycaster (Unity UI): base of the components that find what a pointer hits.
namespace UnityEngine.EventSystems
{
    public abstract class BaseRaycaster : UIBehaviour
    {
        public virtual int sortOrderPriority => int.MinValue;

        public virtual int renderOrderPriority => int.MinValue;
    }
}
