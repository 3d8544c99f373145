// Stand-in for PixelCrushers.DialogueSystem.Conversation (Dialogue System): a conversation of the dialogue
// database, its entries in the order they are shown.
using System;
using System.Collections.Generic;

namespace PixelCrushers.DialogueSystem
{
    [Serializable]
    public class Conversation
    {
        public string Title;

        public List<DialogueEntry> dialogueEntries = new List<DialogueEntry>();
    }
}
