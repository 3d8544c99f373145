// Stand-in for PixelCrushers.DialogueSystem.StandardUIQuestTracker (Dialogue System): the on-screen list of
// tracked quests. It asks for a rebuild of the list whenever quests change; how the list is rebuilt
// (RefreshAtEndOfFrame, AddQuestTrack) is left to the subclass.
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

namespace PixelCrushers.DialogueSystem
{
    public abstract class StandardUIQuestTracker : MonoBehaviour
    {
        /// <summary>Parent of the quest instances.</summary>
        public Transform container;

        /// <summary>Keep the container shown when no quest is tracked.</summary>
        public bool showContainerIfEmpty = true;

        /// <summary>The template copied for each quest (hidden itself).</summary>
        public StandardUIQuestTrackTemplate questTrackTemplate;

        /// <summary>List active and return-to-NPC quests.</summary>
        public bool showActiveQuests = true;

        /// <summary>List succeeded and failed quests.</summary>
        public bool showCompletedQuests;

        protected List<StandardUIQuestTrackTemplate> instantiatedItems = new List<StandardUIQuestTrackTemplate>();

        protected List<StandardUIQuestTrackTemplate> unusedInstances = new List<StandardUIQuestTrackTemplate>();

        protected int siblingIndexCounter;

        /// <summary>The running rebuild, null when none runs.</summary>
        protected Coroutine refreshCoroutine;

        private void Awake()
        {
            if (questTrackTemplate != null)
            {
                questTrackTemplate.gameObject.SetActive(false);
            }
        }

        protected virtual void OnEnable()
        {
            QuestLog.QuestsChanged += UpdateTracker;
            UpdateTracker();
        }

        protected virtual void OnDisable()
        {
            QuestLog.QuestsChanged -= UpdateTracker;
            // Disabling stops the coroutines of this object.
            refreshCoroutine = null;
        }

        /// <summary>Rebuilds the list (at the end of the frame), unless a rebuild is already running.</summary>
        private void UpdateTracker()
        {
            if (refreshCoroutine != null)
            {
                return;
            }
            refreshCoroutine = StartCoroutine(RefreshAtEndOfFrame());
        }

        /// <summary>Waits for the end of the frame, then shows each tracked quest in the shown states.</summary>
        protected abstract IEnumerator RefreshAtEndOfFrame();

        /// <summary>Shows one quest: takes an unused instance or copies the template, then fills it.</summary>
        protected abstract void AddQuestTrack(string quest);

        /// <summary>The heading of a quest: its title.</summary>
        protected string GetQuestHeading(string quest)
        {
            return QuestLog.GetQuestTitle(quest);
        }

        /// <summary>Gives the instance the quest's heading.</summary>
        protected void SetupQuestTrackInstance(StandardUIQuestTrackTemplate instance, string quest, string heading)
        {
            instance.description = heading;
        }
    }
}
