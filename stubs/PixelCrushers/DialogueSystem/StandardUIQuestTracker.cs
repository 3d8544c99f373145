// Stand-in for PixelCrushers.DialogueSystem.StandardUIQuestTracker (Dialogue System): the on-screen list of
// tracked quests. It rebuilds the list at the end of the frame whenever quests change: one instance of the
// template per tracked quest in the shown states, under the container, reusing earlier instances.
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

namespace PixelCrushers.DialogueSystem
{
    public class StandardUIQuestTracker : MonoBehaviour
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

        protected virtual void Awake()
        {
            if (questTrackTemplate != null)
            {
                questTrackTemplate.gameObject.SetActive(false);
            }
        }

        protected virtual void OnEnable()
        {
            QuestLog.QuestsChanged += OnQuestsChanged;
            UpdateTracker();
        }

        protected virtual void OnDisable()
        {
            QuestLog.QuestsChanged -= OnQuestsChanged;
            // Disabling stops the coroutines of this object.
            refreshCoroutine = null;
        }

        /// <summary>Rebuilds the list at the end of the frame, unless a rebuild is already running.</summary>
        public virtual void UpdateTracker()
        {
            if (!isActiveAndEnabled || refreshCoroutine != null)
            {
                return;
            }
            refreshCoroutine = StartCoroutine(RefreshAtEndOfFrame());
        }

        protected virtual IEnumerator RefreshAtEndOfFrame()
        {
            yield return CoroutineUtility.endOfFrame;
            unusedInstances.AddRange(instantiatedItems);
            instantiatedItems.Clear();
            siblingIndexCounter = 0;
            int numShown = 0;
            QuestState shownStates = (showActiveQuests ? QuestState.Active | QuestState.ReturnToNPC : 0) |
                                     (showCompletedQuests ? QuestState.Success | QuestState.Failure : 0);
            foreach (string quest in QuestLog.GetAllQuests(shownStates))
            {
                if (QuestLog.IsQuestTrackingEnabled(quest))
                {
                    AddQuestTrack(quest);
                    numShown++;
                }
            }
            if (container != null)
            {
                container.gameObject.SetActive(showContainerIfEmpty || numShown > 0);
            }
            foreach (StandardUIQuestTrackTemplate unused in unusedInstances)
            {
                if (unused != null)
                {
                    Destroy(unused.gameObject);
                }
            }
            unusedInstances.Clear();
            refreshCoroutine = null;
        }

        /// <summary>Shows one quest: takes an unused instance or copies the template, then fills it.</summary>
        protected virtual void AddQuestTrack(string quest)
        {
            if (container == null || questTrackTemplate == null)
            {
                return;
            }
            string heading = GetQuestHeading(quest);
            StandardUIQuestTrackTemplate instance;
            if (unusedInstances.Count > 0)
            {
                instance = unusedInstances[0];
                unusedInstances.RemoveAt(0);
            }
            else
            {
                instance = Instantiate(questTrackTemplate.gameObject).GetComponent<StandardUIQuestTrackTemplate>();
            }
            if (instance == null)
            {
                return;
            }
            instance.name = heading;
            instance.transform.SetParent(container, false);
            instance.gameObject.SetActive(true);
            instantiatedItems.Add(instance);
            SetupQuestTrackInstance(instance, quest, heading);
            instance.transform.SetSiblingIndex(siblingIndexCounter++);
        }

        /// <summary>The heading of a quest: its title.</summary>
        protected string GetQuestHeading(string quest)
        {
            return QuestLog.GetQuestTitle(quest);
        }

        /// <summary>Gives the instance the quest's heading and the texts of its active entries.</summary>
        protected void SetupQuestTrackInstance(StandardUIQuestTrackTemplate instance, string quest, string heading)
        {
            instance.Initialize();
            instance.SetDescription(heading, QuestLog.GetQuestState(quest));
            int entryCount = QuestLog.GetQuestEntryCount(quest);
            for (int i = 1; i <= entryCount; i++)
            {
                QuestState entryState = QuestLog.GetQuestEntryState(quest, i);
                if (entryState == QuestState.Active || entryState == QuestState.ReturnToNPC)
                {
                    instance.AddEntryDescription(QuestLog.GetQuestEntry(quest, i), entryState);
                }
            }
        }

        private void OnQuestsChanged(string quest)
        {
            UpdateTracker();
        }
    }
}
