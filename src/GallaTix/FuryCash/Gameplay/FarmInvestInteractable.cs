/*
 * Shows an interaction prompt when the player stands in this object's 2D trigger, and opens the
 * farm upgrade menu when they press interact. A player is anything tagged Player, or any collider
 * whose attached rigidbody is tagged Player. The player's colliders are tracked in a set, so
 * presence ends only when the last one leaves. Each frame, Update hides the bubble and subtitle
 * while any upgrade canvas is open and brings them back afterwards. If the farm is owned, a press
 * raises FarmEvent with the manager; otherwise it re-shows the prompt. After an open, new presses
 * are ignored until the input is released. Persistence stores only whether the GameObject is
 * active, and OnEnable saves this object unless OnLoad is the one enabling it.
 */
using UnityEngine;
using MoreMountains.Tools;
using MoreMountains.TopDownEngine;

namespace GallaTix.FuryCash.Gameplay
{
    [RequireComponent(typeof(Collider2D))]
    public class FarmInvestInteractable : MMPersistentBase
    {
        [Header("Farm")]
        [SerializeField] private FarmUpgradeManager farmUpgradeManager;

        [Header("Bubble")]
        [SerializeField] private SpriteRenderer bubbleSprite;
        /// <summary>
        /// Local Y distance added to the bubble's rest height at the top of each ping-pong leg.
        /// </summary>
        [SerializeField] private float bounceHeight = 0.15f;
        /// <summary>
        /// ShowBubble uses it as 0.3 / max(bounceSpeed, 0.1) seconds per leg: the default of 1
        /// gives 0.3 s, and anything below 0.1 is clamped to 3 s.
        /// </summary>
        [SerializeField] private float bounceSpeed = 1f;
        [SerializeField] private Sprite speakerPortrait;

        [Header("Dialogue Prompt")]
        [SerializeField] private string speakerName = "Granja";
        [SerializeField] private string promptMessage = "Presiona X para abrir el menú de mejoras";
        [SerializeField] private string lockedPromptMessage = "Compra esta propiedad para desbloquear sus mejoras";

        [Header("Input")]
        [SerializeField] private KeyCode interactKey = KeyCode.X;

        /// <summary>
        /// Mirrors whether _playerColliders is non-empty; only the last exit or OnDisable clears
        /// it.
        /// </summary>
        private bool _playerInside;
        /// <summary>
        /// Set only after the subtitle guard accepts the request, so HidePrompt hides only a
        /// subtitle this component actually showed.
        /// </summary>
        private bool _isShowingPrompt;
        /// <summary>
        /// Rest position taken in Awake; every show and hide puts the bubble back here before
        /// tweening.
        /// </summary>
        private Vector3 _bubbleInitialPos;

        /// <summary>
        /// Raised during OnLoad so that activating the object from saved data does not trigger a
        /// save straight back from OnEnable.
        /// </summary>
        private bool _isLoading;
        /// <summary>
        /// Set when the menu opens, so the press that opened it cannot open it again once the
        /// canvas closes while the key is still held.
        /// </summary>
        private bool _waitingForInteractRelease;
        private readonly System.Collections.Generic.HashSet<Collider2D> _playerColliders = new System.Collections.Generic.HashSet<Collider2D>();

        private void Awake()
        {
            if (bubbleSprite != null)
            {
                _bubbleInitialPos = bubbleSprite.transform.localPosition;
                bubbleSprite.gameObject.SetActive(false);
            }
        }

        private void OnEnable()
        {
            // Skips the save when the enable comes from OnLoad.
            if (_isLoading) return;
            MMPersistanceManagerExtended manager = MMPersistenceManager.Instance as MMPersistanceManagerExtended;
            if (manager != null) manager.SavePersistentObject(this);
        }

        private void Update()
        {
            // Hides both every frame a canvas is open; the bubble being inactive is what lets the
            // block below restore them after it closes.
            if (FarmInvestCanvasController.IsAnyCanvasOpen)
            {
                HidePrompt();
                HideBubble();
                return;
            }

            // An inactive bubble while the player is inside means the prompt was dismissed, for
            // example by a canvas, so both are shown again.
            if (_playerInside && bubbleSprite != null && !bubbleSprite.gameObject.activeSelf)
            {
                ShowBubble();
                ShowPrompt();
            }

            // While waiting for release, press detection is skipped entirely; the flag clears on
            // the first frame the input is not held.
            if (_waitingForInteractRelease)
            {
                if (!IsInteractHeld())
                    _waitingForInteractRelease = false;
                return;
            }

            if (_playerInside && WasInteractPressed())
            {
                // A null manager is treated as locked too, but ShowPrompt then picks
                // promptMessage, because the locked text needs a manager that reports not owned.
                if (farmUpgradeManager == null || !farmUpgradeManager.IsOwned)
                {
                    ShowPrompt();
                    return;
                }

                // The bubble and subtitle are cleared before the event, so the menu opens without
                // the overlay.
                HidePrompt();
                HideBubble();
                _waitingForInteractRelease = true;
                FarmEvent.Trigger(farmUpgradeManager);
            }
        }

        private void OnTriggerEnter2D(Collider2D collision)
        {
            if (!IsPlayerCollider(collision)) return;

            // The set ignores repeated adds of the same collider.
            _playerColliders.Add(collision);
            _playerInside = true;

            // Presence is still recorded while a canvas is open, so Update shows the bubble once
            // the canvas closes.
            if (FarmInvestCanvasController.IsAnyCanvasOpen) return;

            ShowBubble();
            ShowPrompt();
        }

        private void OnTriggerExit2D(Collider2D collision)
        {
            if (!IsPlayerCollider(collision)) return;

            _playerColliders.Remove(collision);

            // A player with several colliders stays inside until every one of them has exited.
            if (_playerColliders.Count > 0) return;

            _playerInside = false;
            // Clearing the wait lets the first press on the next entry open the menu.
            _waitingForInteractRelease = false;
            HideBubble();
            HidePrompt();
        }

        private void OnDisable()
        {
            // Resets presence so that, after re-enabling, the player counts as inside only after a
            // new trigger enter.
            _playerInside = false;
            HidePrompt();
            _waitingForInteractRelease = false;
            _playerColliders.Clear();
        }

        private bool IsPlayerCollider(Collider2D collision)
        {
            if (collision == null) return false;

            if (collision.CompareTag("Player"))
                return true;

            // Covers child colliders whose own tag differs but whose rigidbody object is tagged
            // Player.
            return collision.attachedRigidbody != null && collision.attachedRigidbody.CompareTag("Player");
        }

        private bool WasInteractPressed()
        {
            if (InputManager.Instance != null && InputManager.Instance.InteractButton != null &&
                InputManager.Instance.InteractButton.State.CurrentState == MMInput.ButtonStates.ButtonDown)
                return true;

            // The key is checked both when InputManager is missing and when its button is not
            // down, so either source can open the menu.
            return Input.GetKeyDown(interactKey);
        }

        /// <summary>
        /// Unlike WasInteractPressed, when the InputManager button exists it alone decides, and the
        /// key is consulted only when there is no InputManager or button.
        /// </summary>
        private bool IsInteractHeld()
        {
            if (InputManager.Instance != null && InputManager.Instance.InteractButton != null)
            {
                MMInput.ButtonStates state = InputManager.Instance.InteractButton.State.CurrentState;
                return state == MMInput.ButtonStates.ButtonDown || state == MMInput.ButtonStates.ButtonPressed;
            }

            return Input.GetKey(interactKey);
        }

        private void ShowBubble()
        {
            if (bubbleSprite == null) return;
            bubbleSprite.gameObject.SetActive(true);

            // Resets the position and cancels any running tween, so repeated calls neither stack
            // tweens nor drift the bubble upward.
            bubbleSprite.transform.localPosition = _bubbleInitialPos;
            LeanTween.cancel(bubbleSprite.gameObject);

            float duration = 1f / Mathf.Max(bounceSpeed, 0.1f);
            LeanTween.moveLocalY(bubbleSprite.gameObject, _bubbleInitialPos.y + bounceHeight, duration * 0.3f)
                .setEaseOutQuad()
                .setLoopPingPong();
        }

        private void HideBubble()
        {
            if (bubbleSprite == null) return;
            // The tween is cancelled before the position is reset, so it cannot overwrite the
            // reset.
            LeanTween.cancel(bubbleSprite.gameObject);
            bubbleSprite.transform.localPosition = _bubbleInitialPos;
            bubbleSprite.gameObject.SetActive(false);
        }

        private void ShowPrompt()
        {
            string message = farmUpgradeManager != null && !farmUpgradeManager.IsOwned ? lockedPromptMessage : promptMessage;

            if (ConversationRuntimeGuard.Instance.TryShowManualSubtitle(this, nameof(FarmInvestInteractable), speakerName, speakerPortrait, message))
                _isShowingPrompt = true;
        }

        private void HidePrompt()
        {
            if (!_isShowingPrompt) return;

            ConversationRuntimeGuard.Instance.HideManualSubtitle(this);
            _isShowingPrompt = false;
        }

        public override string OnSave()
        {
            FarmInvestInteractableData data = new FarmInvestInteractableData();
            // activeSelf records this object's own flag and ignores inactive parents.
            data.isActivated = base.gameObject.activeSelf;
            return JsonUtility.ToJson(data);
        }

        public override void OnLoad(string data)
        {
            if (data == null) return;

            _isLoading = true;
            FarmInvestInteractableData runtimeData = JsonUtility.FromJson<FarmInvestInteractableData>(data);
            // Loading only ever activates the object; a saved false leaves the current state
            // unchanged.
            if (runtimeData.isActivated)
                base.gameObject.SetActive(true);
            _isLoading = false;
        }
    }
}
