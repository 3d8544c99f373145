// Stand-in for MoreMountains.TopDownEngine.ButtonActivated (MoreMountains TopDownEngine): a zone a character activates,
// with the interact button while a character is inside. Shows a prompt while a character is inside and raises
// OnActivation.
using MoreMountains.Tools;
using UnityEngine;
using UnityEngine.Events;

namespace MoreMountains.TopDownEngine
{
    public class ButtonActivated : MonoBehaviour
    {
        [Header("Activation")]
        public bool Activable = true;
        public LayerMask TargetLayerMask = ~0;

        [Header("Prompt")]
        public ButtonPrompt ButtonPrompt;
        public bool AlwaysShowPrompt = false;

        [Header("Actions")]
        public UnityEvent OnActivation = new UnityEvent();

        protected GameObject _collidingObject;

        protected virtual void Awake()
        {
            if (AlwaysShowPrompt)
            {
                ShowPrompt();
            }
        }

        /// <summary>Runs the zone's action when activable.</summary>
        public virtual void TriggerButtonAction()
        {
            if (!CheckNumberOfUses())
            {
                PromptError();
                return;
            }
            ActivateZone();
        }

        /// <summary>Raises OnActivation.</summary>
        protected virtual void ActivateZone()
        {
            OnActivation?.Invoke();
        }

        /// <summary>True when the zone is activable.</summary>
        protected virtual bool CheckNumberOfUses()
        {
            return Activable;
        }

        /// <summary>What happens when an activation is refused.</summary>
        protected virtual void PromptError()
        {
        }

        public virtual void ShowPrompt()
        {
            if (ButtonPrompt != null)
            {
                ButtonPrompt.Show();
            }
        }

        public virtual void HidePrompt()
        {
            if (ButtonPrompt != null)
            {
                ButtonPrompt.Hide();
            }
        }

        public virtual void OnTriggerEnter2D(Collider2D collider)
        {
            // Only objects on the target layers, one at a time.
            if (collider == null || (TargetLayerMask.value & (1 << collider.gameObject.layer)) == 0)
            {
                return;
            }
            if (_collidingObject != null && _collidingObject != collider.gameObject)
            {
                return;
            }
            _collidingObject = collider.gameObject;
            if (Activable)
            {
                ShowPrompt();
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
        }

        /// <summary>The interact button pressed while a character is inside activates the zone.</summary>
        protected virtual void Update()
        {
            if (_collidingObject == null || !_collidingObject.activeInHierarchy)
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
