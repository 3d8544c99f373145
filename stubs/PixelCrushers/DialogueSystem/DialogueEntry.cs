// Stand-in for PixelCrushers.DialogueSystem.DialogueEntry (Dialogue System): one line of a conversation,
// with the Lua script run when it is shown and its sequence (only message waits are honoured here).
using System;

namespace PixelCrushers.DialogueSystem
{
    [Serializable]
    public class DialogueEntry
    {
        public int id;

        public string DialogueText;

        /// <summary>Sequencer commands; <c>WaitForMessage(X)</c> or <c>@Message(X)</c> holds the conversation until Sequencer.Message("X").</summary>
        public string Sequence;

        /// <summary>Lua run when the entry is shown.</summary>
        public string userScript;
    }
}
