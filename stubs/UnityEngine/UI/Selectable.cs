// Stand-in for UnityEngine.UI.Selectable (Unity UI): base of the controls the user can interact with. A control is
// interactable when its own switch is on and no CanvasGroup above it turns interaction off; pressing it selects it
// in the current EventSystem.
using UnityEngine.EventSystems;

namespace UnityEngine.UI
{
    public class Selectable : UIBehaviour, IPointerDownHandler, ISelectHandler, IDeselectHandler
    {
        [SerializeField] private bool m_Interactable = true;
        [SerializeField] private Graphic m_TargetGraphic;

        public bool interactable
        {
            get { return m_Interactable; }
            set
            {
                if (m_Interactable == value)
                {
                    return;
                }
                m_Interactable = value;
                if (!m_Interactable && EventSystem.current != null && EventSystem.current.currentSelectedGameObject == gameObject)
                {
                    EventSystem.current.SetSelectedGameObject(null);
                }
            }
        }

        public Graphic targetGraphic => m_TargetGraphic;

        /// <summary>Its own switch and every CanvasGroup above it allow interaction.</summary>
        public bool IsInteractable()
        {
            return m_Interactable && CanvasGroup.AllowsInteraction(gameObject);
        }

        /// <summary>Makes this the selected object of the current EventSystem.</summary>
        public void Select()
        {
            var eventSystem = EventSystem.current;
            if (eventSystem == null || eventSystem.alreadySelecting)
            {
                return;
            }
            eventSystem.SetSelectedGameObject(gameObject);
        }

        public void OnPointerDown(PointerEventData eventData)
        {
            if (IsInteractable())
            {
                Select();
            }
        }

        /// <summary>Called when the control becomes the selected object.</summary>
        public virtual void OnSelect(BaseEventData eventData)
        {
        }

        /// <summary>Called when the control stops being the selected object.</summary>
        public virtual void OnDeselect(BaseEventData eventData)
        {
        }
    }
}
