using System.Collections.Generic;
using UnityEngine;

namespace GallaTix.FuryCash.Gameplay.SideQuests
{
    /// <summary>
    /// One side quest: its id (the key of its saved state) and its stages in order.
    /// </summary>
    [CreateAssetMenu(fileName = "SideQuest", menuName = "ScriptableObjects/Quests/Side Quest")]
    public class SideQuestData : ScriptableObject
    {
        public string id;
        public List<SideQuestStage> stages = new List<SideQuestStage>();
    }
}
