/*
 * Starts quests by id when a dialogue finishes and counts their steps as quest items report
 * completion. It shows progress messages and raises OnQuestCompleted when every step is done.
 * Several quests can run at once, and each step is credited to the running quest that contains the
 * item.
 */
using System;
using System.Collections.Generic;
using GallaTix.FuryCash.Entities;
using GallaTix.FuryCash.UI;
using UnityEngine;

namespace GallaTix.FuryCash.Handlers
{
    public class QuestsManager : MonoBehaviour
    {
        [SerializeField]
        private List<QuestData> quests;
        [SerializeField]
        private UI_Quests uiQuests;

        private QuestData currentQuest;


        public event Action<QuestData> OnQuestCompleted;

        public void OnDialogeDialogueFinished(string questId)
        {
           TryFindQuest(questId);
        }

        private void TryFindQuest(string questId)
        {
            QuestData quest = quests.Find(q => q.questId == questId);
            // Unknown ids, running quests and finished quests are ignored, so each quest starts
            // once. A quest with no items counts as finished and never starts.
            if (quest == null || quest.InProgress || quest.Completed)
            {
                return;
            }

            currentQuest = quest;
            ShowMessage(currentQuest.description, 3);
            currentQuest.InProgress = true;

            foreach (var questItem in currentQuest.questItems)
            {
                // The step handler is attached before Setup, so a step reported during Setup is
                // still counted.
                questItem.OnCompletedStep += CompleteStepOfCurrentQuest;
                questItem.Setup();
            }
        }

        private void CompleteStepOfCurrentQuest(QuestItem item)
        {
            item.Clear();
            // Steps are counted on the running quest that owns the item.
            QuestData quest = quests.Find(q => q.InProgress && !q.Completed && q.questItems.Contains(item)) ?? currentQuest;
            quest.StepsCounter++;

            if (quest.Completed)
            {               
                uiQuests.ShowQuestMessage("¡Mision Completada!", 3);
                OnQuestCompleted?.Invoke(quest);
                return;
            }

            // For example, the second of three steps shows "Completado 2/3".
            uiQuests.ShowQuestMessage($"Completado {quest.StepsCounter}/{quest.questItems.Count}", 3);
        }

        public void ShowMessage(string message, float duration)
        {
            uiQuests.ShowQuestMessage(message,duration);
        }
    }
}
