// Stand-in for PixelCrushers.DialogueSystem.StandardUIQuestTrackTemplate (Dialogue System): one quest shown
// by the quest tracker. Nothing is drawn; it holds the heading and the entry texts it was given.
using System.Collections.Generic;
using UnityEngine;

namespace PixelCrushers.DialogueSystem
{
    public class StandardUIQuestTrackTemplate : MonoBehaviour
    {
        private readonly List<string> _entryDescriptions = new List<string>();

        /// <summary>The quest heading shown.</summary>
        public string description { get; private set; }

        /// <summary>The entry lines shown under the heading.</summary>
        public IReadOnlyList<string> entryDescriptions => _entryDescriptions;

        /// <summary>Clears what an earlier quest left.</summary>
        public virtual void Initialize()
        {
            description = string.Empty;
            _entryDescriptions.Clear();
        }

        public virtual void SetDescription(string text, QuestState questState)
        {
            description = text ?? string.Empty;
        }

        public virtual void AddEntryDescription(string text, QuestState entryState)
        {
            _entryDescriptions.Add(text ?? string.Empty);
        }
    }
}
