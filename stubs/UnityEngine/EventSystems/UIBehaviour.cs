// Stand-in for UnityEngine.EventSystems.UIBehaviour (Unity UI): base of the UI components; declares OnEnable and
// OnDisable as protected virtuals so that UI stand-ins can override them.
namespace UnityEngine.EventSystems
{
    public abstract class UIBehaviour : MonoBehaviour
    {
        protected virtual void OnEnable()
        {
        }

        protected virtual void OnDisable()
        {
        }

        /// <summary>True while the component is enabled on an active object.</summary>
        public bool IsActive()
        {
            return isActiveAndEnabled;
        }
    }
}
