/*
 * Serializable quest definition whose completion is derived: Completed is true once StepsCounter
 * reaches the number of quest items, so an empty item list counts as complete from the start.
 */
using System.Collections.Generic;
using UnityEngine;

namespace GallaTix.FuryCash.Handlers
{
    [System.Serializable]
    public class QuestData
    {
        public string questId;
        [TextArea]
        public string description;
        public QuestType questType;
        public List<QuestItem> questItems;
        public bool InProgress { get; set; }
        public bool Completed => StepsCounter >= questItems.Count;

        public int StepsCounter { get; set; }
    }
}
