// Stand-in for PixelCrushers.DialogueSystem.Item (Dialogue System): a quest or item of the dialogue database.
// Loaded into the Lua table Item (alias Quest) when the dialogue system starts: Name, Title, Description,
// Success_Description, Failure_Description, State, Track, Entry_Count, Entry_n, Entry_n_State.
using System;
using System.Collections.Generic;

namespace PixelCrushers.DialogueSystem
{
    [Serializable]
    public class Item
    {
        /// <summary>A quest entry: its text and initial state.</summary>
        [Serializable]
        public class Entry
        {
            public string Text;

            public QuestState State = QuestState.Unassigned;
        }

        public int id;

        /// <summary>The quest's name, its key in Lua (Quest["Name"]).</summary>
        public string Name;

        /// <summary>The title shown to the player; the name when empty.</summary>
        public string Title;

        public string Description;

        public string SuccessDescription;

        public string FailureDescription;

        /// <summary>True for a plain item, false for a quest.</summary>
        public bool IsItem;

        /// <summary>The quest's state when the game starts.</summary>
        public QuestState State = QuestState.Unassigned;

        /// <summary>Whether the quest tracker shows the quest.</summary>
        public bool Track;

        public List<Entry> Entries = new List<Entry>();
    }
}
