// Stand-in for UnityEngine.UI.Selectable (Unity UI): base of the controls the user can interact with. A control is
// interactable when its own switch is on and no CanvasGroup above it turns interaction off; pressing it selects it
// in the current EventSystem.
using UnityEngine.EventSystems;

namespace UnityEngine.UI
{
    public class Selectable : UIBehaviour, IPointerDownHandler, IPointerUpHandler, IPointerEnterHandler, IPointerExitHandler, ISelectHandler, IDeselectHandler
    {
        [SerializeField] private bool m_Interactable = true;
        [SerializeField] private Graphic m_TargetGraphic;

        private bool _pointerInside;
        private bool _pointerDown;
        private bool _selected;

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

        public Graphic targetGraphic
        {
            get { return m_TargetGraphic; }
            set { m_TargetGraphic = value; }
        }

        /// <summary>True while a pointer is over the control.</summary>
        protected bool isPointerInside => _pointerInside;

        /// <summary>True while a pointer is pressed on the control.</summary>
        protected bool isPointerDown => _pointerDown;

        /// <summary>True while the control is the selected object.</summary>
        protected bool hasSelection => _selected;

        /// <summary>Its own switch and every CanvasGroup above it allow interaction.</summary>
        public virtual bool IsInteractable()
        {
            return m_Interactable && CanvasGroup.AllowsInteraction(gameObject);
        }

        /// <summary>Makes this the selected object of the current EventSystem.</summary>
        public virtual void Select()
        {
            var eventSystem = EventSystem.current;
            if (eventSystem == null || eventSystem.alreadySelecting)
            {
                return;
            }
            eventSystem.SetSelectedGameObject(gameObject);
        }

        public virtual void OnPointerDown(PointerEventData eventData)
        {
            if (eventData.button != PointerEventData.InputButton.Left)
            {
                return;
            }
            if (IsInteractable() && EventSystem.current != null)
            {
                EventSystem.current.SetSelectedGameObject(gameObject, eventData);
            }
            _pointerDown = true;
        }

        public virtual void OnPointerUp(PointerEventData eventData)
        {
            if (eventData.button != PointerEventData.InputButton.Left)
            {
                return;
            }
            _pointerDown = false;
        }

        public virtual void OnPointerEnter(PointerEventData eventData)
        {
            _pointerInside = true;
        }

        public virtual void OnPointerExit(PointerEventData eventData)
        {
            _pointerInside = false;
        }

        public virtual void OnSelect(BaseEventData eventData)
        {
            _selected = true;
        }

        public virtual void OnDeselect(BaseEventData eventData)
        {
            _selected = false;
        }

        protected override void OnDisable()
        {
            _pointerInside = false;
            _pointerDown = false;
            base.OnDisable();
        }
    }
}
