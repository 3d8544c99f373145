// Stand-in for PixelCrushers.DialogueSystem.Item (Dialogue System): a quest of the dialogue database. Loaded
// into the Lua table Quest when the dialogue system starts: Title, State, Track.
using System;

namespace PixelCrushers.DialogueSystem
{
    [Serializable]
    public class Item
    {
        /// <summary>The quest's name, its key in Lua (Quest["Name"]).</summary>
        public string Name;

        /// <summary>The title shown to the player; the name when empty.</summary>
        public string Title;

        /// <summary>The quest's state when the game starts.</summary>
        public QuestState State = QuestState.Unassigned;

        /// <summary>Whether the quest tracker shows the quest.</summary>
        public bool Track;
    }
}
