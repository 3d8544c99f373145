/*
 * Shows a key hint while a player collider is inside this trigger, and fires a UnityEvent when
 * interact is pressed there. Entering colliders are tracked in a set so the area stays active
 * until the last player collider leaves. After each activation, input is ignored until the button
 * is released.
 */
using System.Collections.Generic;
using MoreMountains.Tools;
using MoreMountains.TopDownEngine;
using TMPro;
using UnityEngine;
using UnityEngine.Events;

namespace GallaTix.FuryCash.Gameplay
{
    [RequireComponent(typeof(Collider2D))]
    public class SimpleInteractionArea : MonoBehaviour
    {
        /// <summary>
        /// A player with several colliders stays inside until all of them have left.
        /// </summary>
        private readonly HashSet<Collider2D> playerColliders = new HashSet<Collider2D>();

        [SerializeField] private KeyCode key;
        [SerializeField] private TMP_Text text;
        [SerializeField] private GameObject hint;
        [SerializeField] private UnityEvent onActivation;

        private bool isInside;
        /// <summary>
        /// Set on activation and cleared on release, exit or disable; while set, Update only
        /// watches for the release.
        /// </summary>
        private bool waitingForInteractRelease;

        void Start()
        {
            if (text != null)
            {
                // The label shows the key's enum name; for example, KeyCode.E gives "E".
                text.text = key.ToString();
            }
            else
            {
                Debug.LogWarning($"[{nameof(SimpleInteractionArea)}] Missing key text reference on '{name}'.", this);
            }

            if (hint == null)
            {
                Debug.LogWarning($"[{nameof(SimpleInteractionArea)}] Missing hint GameObject reference on '{name}'.", this);
            }

            SetHintVisible(false);
        }

        private void Update()
        {
            if (waitingForInteractRelease)
            {
                if (!IsInteractHeld())
                {
                    waitingForInteractRelease = false;
                }

                return;
            }

            if (isInside && WasInteractPressed())
            {
                // Open detail panels are closed before the event runs.
                EnvironmentDetail.ForceCloseAllActiveDetails(false);
                waitingForInteractRelease = true;
                onActivation?.Invoke();
            }
        }

        private void OnTriggerEnter2D(Collider2D collision)
        {
            if (!IsPlayerCollider(collision))
                return;

            playerColliders.Add(collision);
            isInside = true;
            SetHintVisible(isInside);
        }

        private void OnTriggerExit2D(Collider2D collision)
        {
            if (!IsPlayerCollider(collision))
                return;

            playerColliders.Remove(collision);

            if (playerColliders.Count > 0)
                return;

            isInside = false;
            // Leaving also clears the release latch, so the next entry starts ready to activate.
            waitingForInteractRelease = false;
            SetHintVisible(isInside);
        }

        private void OnDisable()
        {
            isInside = false;
            waitingForInteractRelease = false;
            playerColliders.Clear();
            SetHintVisible(false);
        }

        private void SetHintVisible(bool value)
        {
            if (hint == null)
                return;

            if (hint.activeSelf != value)
                hint.SetActive(value);
        }

        private bool IsPlayerCollider(Collider2D collision)
        {
            if (collision == null)
                return false;

            if (collision.CompareTag("Player"))
                return true;

            // Also accepts colliders whose attached Rigidbody2D carries the Player tag.
            return collision.attachedRigidbody != null && collision.attachedRigidbody.CompareTag("Player");
        }

        private bool WasInteractPressed()
        {
            if (InputManager.Instance != null && InputManager.Instance.InteractButton != null)
            {
                if (InputManager.Instance.InteractButton.State.CurrentState == MMInput.ButtonStates.ButtonDown)
                    return true;
            }

            // The configured key works alongside the engine's interact button.
            return Input.GetKeyDown(key);
        }

        private bool IsInteractHeld()
        {
            if (InputManager.Instance != null && InputManager.Instance.InteractButton != null)
            {
                MMInput.ButtonStates currentState = InputManager.Instance.InteractButton.State.CurrentState;
                return currentState == MMInput.ButtonStates.ButtonDown
                    || currentState == MMInput.ButtonStates.ButtonPressed;
            }

            // The key is consulted only when no engine interact button exists; otherwise release
            // is judged by the button alone.
            return Input.GetKey(key);
        }
    }
}
