using PixelCrushers.DialogueSystem;
using UnityEngine;

namespace GallaTix.FuryCash.Gameplay
{
    /// <summary>
    /// Shares the Dialogue System's dialogue panel between conversations and the manual subtitles
    /// that prompts, details and narrative sequences put up outside a conversation. One owner holds
    /// the manual subtitle at a time; a running conversation always wins the panel.
    /// </summary>
    public class ConversationRuntimeGuard : MonoBehaviour
    {
        private static ConversationRuntimeGuard _instance;

        private MonoBehaviour _owner;
        private string _text;
        private DialogueSystemController _observedController;

        /// <summary>
        /// Callers never check for null, so the guard creates itself on first use and lives across
        /// scene loads.
        /// </summary>
        public static ConversationRuntimeGuard Instance
        {
            get
            {
                if (_instance == null)
                {
                    _instance = FindObjectOfType<ConversationRuntimeGuard>();
                }

                if (_instance == null)
                {
                    GameObject guardObject = new GameObject("[ConversationRuntimeGuard]");
                    DontDestroyOnLoad(guardObject);
                    _instance = guardObject.AddComponent<ConversationRuntimeGuard>();
                }

                return _instance;
            }
        }

        /// <summary>
        /// Hides any manual subtitle and forgets its owner (used on return to login). Does nothing
        /// when the guard was never created.
        /// </summary>
        public static void ResetRuntimeState()
        {
            if (_instance == null)
            {
                return;
            }

            _instance.ClearSubtitle(true);
        }

        private void Awake()
        {
            if (_instance != null && _instance != this)
            {
                Destroy(gameObject);
                return;
            }

            _instance = this;
        }

        private void OnDestroy()
        {
            StopObservingConversations();
            if (_instance == this)
            {
                _instance = null;
            }
        }

        /// <summary>
        /// Opens the dialogue panel with the speaker's name, portrait and text, and records the owner.
        /// Returns false, and shows nothing, while a conversation runs, when there is no owner or
        /// text, or when the scene has no dialogue UI. A new owner takes the subtitle over from the
        /// previous one.
        /// </summary>
        public bool TryShowManualSubtitle(MonoBehaviour owner, string ownerTag, string speakerName, Sprite portrait, string text)
        {
            if (owner == null || string.IsNullOrEmpty(text))
            {
                return false;
            }

            if (DialogueManager.isConversationActive || DialogueManager.standardDialogueUI == null)
            {
                return false;
            }

            _owner = owner;
            _text = text;

            ObserveConversations();
            SetSubtitlePanel(speakerName, portrait, text);
            DialogueManager.SetDialoguePanel(true);
            return true;
        }

        /// <summary>
        /// Hides the subtitle only when this owner holds it, so one prompt never closes another's.
        /// </summary>
        public void HideManualSubtitle(MonoBehaviour owner)
        {
            if (owner == null || _owner != owner)
            {
                return;
            }

            ClearSubtitle(true);
        }

        /// <summary>
        /// A destroyed owner can no longer hide its subtitle, so the guard does it for it.
        /// </summary>
        private void Update()
        {
            if (_text != null && _owner == null)
            {
                ClearSubtitle(true);
            }
        }

        /// <summary>
        /// The subtitle is taken off the panel; the panel is hidden only while no conversation uses it.
        /// </summary>
        private void ClearSubtitle(bool hidePanel)
        {
            bool wasShowing = _text != null;

            _owner = null;
            _text = null;
            StopObservingConversations();

            if (wasShowing && DialogueManager.standardDialogueUI != null)
            {
                SetSubtitlePanel(null, null, null);
            }

            if (hidePanel && wasShowing && !DialogueManager.isConversationActive)
            {
                DialogueManager.SetDialoguePanel(false, true);
            }
        }

        /// <summary>
        /// Puts the speaker's name, portrait and text on the dialogue UI's NPC subtitle panel; nulls
        /// clear it.
        /// </summary>
        private static void SetSubtitlePanel(string speakerName, Sprite portrait, string text)
        {
            StandardUISubtitlePanel panel = DialogueManager.standardDialogueUI.conversationUIElements.defaultNPCSubtitlePanel;
            if (panel == null)
            {
                return;
            }

            panel.portraitName.text = speakerName;
            panel.subtitleText.text = text;
            if (panel.portraitImage != null)
            {
                panel.portraitImage.sprite = portrait;
            }
        }

        private void ObserveConversations()
        {
            DialogueSystemController controller = DialogueManager.instance;
            if (controller == _observedController)
            {
                return;
            }

            StopObservingConversations();
            _observedController = controller;
            if (_observedController != null)
            {
                _observedController.conversationStarted += HandleConversationStarted;
            }
        }

        private void StopObservingConversations()
        {
            if (_observedController != null)
            {
                _observedController.conversationStarted -= HandleConversationStarted;
            }

            _observedController = null;
        }

        /// <summary>
        /// A conversation takes the panel over; the manual subtitle is dropped without hiding the
        /// panel the conversation now uses.
        /// </summary>
        private void HandleConversationStarted(Transform actor)
        {
            ClearSubtitle(false);
        }
    }
}
