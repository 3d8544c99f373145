// Stand-in for MoreMountains.TopDownEngine.ButtonActivated (MoreMountains TopDownEngine): a zone a character activates,
// automatically on entering or with the interact button while inside. Counts its uses, shows a prompt while a
// character is inside and raises OnActivation.
using MoreMountains.Tools;
using UnityEngine;
using UnityEngine.Events;

namespace MoreMountains.TopDownEngine
{
    public class ButtonActivated : MonoBehaviour
    {
        [Header("Activation")]
        public bool Activable = true;
        public bool AutoActivation = false;
        public bool OnlyOneActivationAtOnce = true;
        public LayerMask TargetLayerMask = ~0;

        [Header("Number of activations")]
        public bool UnlimitedActivations = true;
        public int MaxNumberOfActivations = 0;

        [Header("Prompt")]
        public ButtonPrompt ButtonPrompt;
        public bool AlwaysShowPrompt = false;
        public bool ShowPromptWhenColliding = true;

        [Header("Actions")]
        public UnityEvent OnActivation = new UnityEvent();
        public UnityEvent OnExit = new UnityEvent();

        protected GameObject _collidingObject;
        protected int _numberOfActivationsLeft;
        protected bool _promptShown;

        protected virtual void Awake()
        {
            Initialization();
        }

        public virtual void Initialization()
        {
            _numberOfActivationsLeft = MaxNumberOfActivations;
            if (AlwaysShowPrompt)
            {
                ShowPrompt();
            }
        }

        /// <summary>Runs the zone's action when activable and uses are left.</summary>
        public virtual void TriggerButtonAction()
        {
            if (!CheckNumberOfUses())
            {
                PromptError();
                return;
            }
            ActivateZone();
        }

        /// <summary>Counts one use and raises OnActivation.</summary>
        protected virtual void ActivateZone()
        {
            if (!UnlimitedActivations)
            {
                _numberOfActivationsLeft--;
            }
            OnActivation?.Invoke();
        }

        /// <summary>True when the zone is activable and has uses left.</summary>
        protected virtual bool CheckNumberOfUses()
        {
            if (!Activable)
            {
                return false;
            }
            return UnlimitedActivations || _numberOfActivationsLeft > 0;
        }

        /// <summary>What happens when an activation is refused.</summary>
        protected virtual void PromptError()
        {
        }

        public virtual void ShowPrompt()
        {
            _promptShown = true;
            if (ButtonPrompt != null)
            {
                ButtonPrompt.Show();
            }
        }

        public virtual void HidePrompt()
        {
            _promptShown = false;
            if (ButtonPrompt != null)
            {
                ButtonPrompt.Hide();
            }
        }

        /// <summary>True when the object is on one of the target layers.</summary>
        protected virtual bool TestForLayer(GameObject collider)
        {
            return (TargetLayerMask.value & (1 << collider.layer)) != 0;
        }

        public virtual void OnTriggerEnter2D(Collider2D collider)
        {
            if (collider == null || !TestForLayer(collider.gameObject))
            {
                return;
            }
            if (OnlyOneActivationAtOnce && _collidingObject != null && _collidingObject != collider.gameObject)
            {
                return;
            }
            _collidingObject = collider.gameObject;
            if (ShowPromptWhenColliding && Activable)
            {
                ShowPrompt();
            }
            if (AutoActivation)
            {
                TriggerButtonAction();
            }
        }

        public virtual void OnTriggerExit2D(Collider2D collider)
        {
            if (collider == null || collider.gameObject != _collidingObject)
            {
                return;
            }
            _collidingObject = null;
            if (!AlwaysShowPrompt)
            {
                HidePrompt();
            }
            OnExit?.Invoke();
        }

        /// <summary>The interact button pressed while a character is inside activates the zone.</summary>
        protected virtual void Update()
        {
            if (AutoActivation || _collidingObject == null || !_collidingObject.activeInHierarchy)
            {
                return;
            }
            Character character = _collidingObject.GetComponentInParent<Character>();
            InputManager inputManager = character != null && character.LinkedInputManager != null
                ? character.LinkedInputManager
                : (InputManager.HasInstance ? InputManager.Instance : null);
            if (inputManager == null || !inputManager.InputDetectionActive || inputManager.InteractButton == null)
            {
                return;
            }
            if (inputManager.InteractButton.State.CurrentState == MMInput.ButtonStates.ButtonDown)
            {
                TriggerButtonAction();
            }
        }
    }
}
