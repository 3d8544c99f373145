using System;

namespace GallaTix.FuryCash.Gameplay
{
    /// <summary>
    /// One line of a narrative sequence, shown before or after the damage phase for displayTime
    /// seconds. Kept out of the global namespace so it does not hide the dialogue system's own
    /// DialogueEntry.
    /// </summary>
    [Serializable]
    public class DialogueEntry
    {
        public string label;
        public string text;
        public DialoguePlacement placement;
        public float displayTime;
    }
}
