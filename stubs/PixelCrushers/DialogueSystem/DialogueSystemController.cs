// Stand-in for PixelCrushers.DialogueSystem.DialogueSystemController (Dialogue System): the component behind
// DialogueManager.instance. It loads its database into Lua and runs conversations plainly: each entry is
// shown in turn (its script run, EveryDialogueEntry observers checked), one a frame, waiting where the
// entry's sequence waits for a sequencer message; after the last one the conversation ends.
using System.Text.RegularExpressions;
using UnityEngine;

namespace PixelCrushers.DialogueSystem
{
    /// <summary>A conversation event with the conversation's actor.</summary>
    public delegate void TransformDelegate(Transform t);

    public class DialogueSystemController : MonoBehaviour
    {
        private static readonly Regex WaitForMessagePattern = new Regex(@"(?:@Message|WaitForMessage)\(\s*([^)]*?)\s*\)");

        /// <summary>The dialogue database (actors, quests, conversations) loaded when the controller wakes.</summary>
        public DialogueDatabase initialDatabase;

        private Conversation _conversation;
        private int _entryIndex;
        private int _shownFrame;
        private string _waitingForMessage;
        private Transform _actor;

        public event TransformDelegate conversationStarted;

        public event TransformDelegate conversationEnded;

        public DialogueDatabase masterDatabase { get; private set; }

        public bool isConversationActive => _conversation != null;

        /// <summary>The dialogue UI on this object or its children.</summary>
        public StandardDialogueUI standardDialogueUI => GetComponentInChildren<StandardDialogueUI>(true);

        private void Awake()
        {
            if (!DialogueManager.TryClaimInstance(this))
            {
                Destroy(gameObject);
                return;
            }
            if (transform.parent == null)
            {
                DontDestroyOnLoad(gameObject);
            }
            masterDatabase = initialDatabase != null ? initialDatabase : ScriptableObject.CreateInstance<DialogueDatabase>();
            PersistentDataManager.Reset();
        }

        /// <summary>Starts the database conversation with this title, unless one is already running.</summary>
        public void StartConversation(string title, Transform actor)
        {
            if (isConversationActive)
            {
                Debug.LogWarning($"{DialogueDebug.Prefix}: Conversation '{title}' not started: another conversation is active.");
                return;
            }
            Conversation conversation = masterDatabase.GetConversation(title);
            if (conversation == null)
            {
                Debug.LogWarning($"{DialogueDebug.Prefix}: Conversation '{title}' not found in the database.");
                return;
            }
            _conversation = conversation;
            _actor = actor;
            _entryIndex = -1;
            DialogueManager.SetDialoguePanel(true);
            conversationStarted?.Invoke(actor);
            ShowNextEntry();
        }

        /// <summary>Ends the running conversation and raises conversationEnded.</summary>
        public void StopConversation()
        {
            if (_conversation == null)
            {
                return;
            }
            Transform actor = _actor;
            _conversation = null;
            _waitingForMessage = null;
            _actor = null;
            DialogueManager.SetDialoguePanel(false);
            conversationEnded?.Invoke(actor);
        }

        /// <summary>A sequencer message: lets a conversation go on that waits for it.</summary>
        internal void ReceiveSequencerMessage(string message)
        {
            if (_waitingForMessage == message)
            {
                _waitingForMessage = null;
            }
        }

        private void ShowNextEntry()
        {
            Conversation conversation = _conversation;
            _entryIndex++;
            if (_entryIndex >= conversation.dialogueEntries.Count)
            {
                StopConversation();
                return;
            }
            DialogueEntry entry = conversation.dialogueEntries[_entryIndex];
            _shownFrame = Time.frameCount;
            Match wait = entry != null && !string.IsNullOrEmpty(entry.Sequence) ? WaitForMessagePattern.Match(entry.Sequence) : Match.Empty;
            _waitingForMessage = wait.Success ? wait.Groups[1].Value.Trim('"', '\'') : null;
            if (entry != null && !string.IsNullOrEmpty(entry.userScript))
            {
                Lua.Run(entry.userScript);
            }
            LuaWatchers.Check(LuaWatchFrequency.EveryDialogueEntry);
        }

        private void Update()
        {
            if (_conversation != null && _waitingForMessage == null && Time.frameCount > _shownFrame)
            {
                ShowNextEntry();
            }
        }
    }
}
