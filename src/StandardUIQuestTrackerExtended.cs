/*
 * Quest tracker that shows its tracks one at a time for a set duration instead of all together.
 * Each end-of-frame refresh rebuilds tracks from the quest log, reusing pooled instances, then
 * displays any track not yet marked shown in turn and hides it again. A ShowQuests UI event
 * received while enabled replays every track in sequence on real time, followed by a cooldown
 * during which further events are ignored. Timings come from the settings asset.
 */
#nullable enable
using MoreMountains.Tools;
using PixelCrushers;
using PixelCrushers.DialogueSystem;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class StandardUIQuestTrackerExtended : StandardUIQuestTracker, MMEventListener<UIEvent>
{
    [Header("Settings")]
    [SerializeField] protected QuestTrackerSettingsSO settings = default!;

    /// <summary>
    /// Track most recently set up by AddQuestTrack.
    /// </summary>
    protected StandardUIQuestTrackTemplate _currentQuest = default!;

    protected Coroutine _showingQuestCorutine = default!;

    /// <summary>
    /// True from the start of a replay until its cooldown ends, blocking overlapping replays.
    /// </summary>
    protected bool _showingMissions = false;

    protected override void OnEnable()
    {
        base.OnEnable();
        EventRegister.MMEventStartListening<UIEvent>(this);
    }

    protected override IEnumerator RefreshAtEndOfFrame()
    {
        yield return CoroutineUtility.endOfFrame;
        // Every current track starts as unused; AddQuestTrack takes from this pool, and whatever
        // remains afterwards is destroyed.
        unusedInstances.AddRange(instantiatedItems);
        siblingIndexCounter = 0;
        int numInLog = 0;
        // State mask: active adds Active and ReturnToNPC, completed adds Success and Failure; with
        // both flags off the mask is 0.
        foreach (string quest in QuestLog.GetAllQuests(((showActiveQuests) ? QuestState.Active | QuestState.ReturnToNPC : 0) | ((showCompletedQuests) ? QuestState.Success | QuestState.Failure : 0)))
        {
            if (QuestLog.IsQuestTrackingEnabled(quest))
            {
                AddQuestTrack(quest);
                numInLog++;
            }
        }
        if (container != null)
        {
            // The container stays visible only when some quest is tracked or showContainerIfEmpty
            // is set.
            container.gameObject.SetActive(showContainerIfEmpty || (numInLog > 0));
        }
        for (int i = 0; i < unusedInstances.Count; i++)
        {
            if (instantiatedItems.Contains(unusedInstances[i]))
            {
                instantiatedItems.Remove(unusedInstances[i]);
            }
            Destroy(unusedInstances[i].gameObject);
        }
        unusedInstances.Clear();

        foreach (var item in instantiatedItems)
        {
            if (item != null)
            {
                StandardUIQuestTrackTemplateExtended newItem = (item as StandardUIQuestTrackTemplateExtended)!;
                // A track is shown only while not yet marked shown; later refreshes keep it
                // hidden, though the wait below still runs for each item.
                newItem.gameObject.SetActive(!newItem.QuestShowed);
                // This wait uses scaled time, unlike the realtime waits in SubShowingQuests.
                yield return new WaitForSeconds(settings.timeShowing);
                DesactivateCurrentMission(item);
                newItem.SetQuestShowed(true);
            }
        }

        refreshCoroutine = null;
    }

    protected override void AddQuestTrack(string quest)
    {
        if (container == null || questTrackTemplate == null) return;
        string heading = GetQuestHeading(quest);
        GameObject go;
        // Reuses the oldest pooled instance before instantiating a new one.
        if (unusedInstances.Count > 0)
        {
            go = unusedInstances[0].gameObject;
            unusedInstances.RemoveAt(0);
        }
        else
        {
            go = Instantiate(questTrackTemplate.gameObject);
            if (go == null)
            {
                Debug.LogError(string.Format("{0}: {1} couldn't instantiate quest track template", new object[] { DialogueDebug.Prefix, name }));
                return;
            }
        }
        go.name = heading;
        go.transform.SetParent(container.transform, false);
        var trackInstance = go.GetComponent<StandardUIQuestTrackTemplate>();

        if (!instantiatedItems.Contains(trackInstance))
            instantiatedItems.Add(trackInstance);
        _currentQuest = trackInstance!;
        if (trackInstance != null)
        {
            SetupQuestTrackInstance(trackInstance, quest, heading);
            // Sibling order follows the order in which the quest log returned quests during this
            // refresh.
            trackInstance.transform.SetSiblingIndex(siblingIndexCounter++);
        }
    }

    protected virtual void DesactivateCurrentMission(StandardUIQuestTrackTemplate item)
    {
        if (item != null)
        {
            item.gameObject.SetActive(false);
        }
    }

    protected virtual void ShowQuests()
    {
        // Ignored while a replay or its cooldown is still running.
        if(!_showingMissions && _showingQuestCorutine == null)
        {
            _showingMissions = true;
            _showingQuestCorutine = StartCoroutine(SubShowingQuests());
        }
    }

    protected virtual IEnumerator SubShowingQuests()
    {
        // Iterating a copy keeps the loop valid if a refresh changes the list during the waits.
        foreach (var item in instantiatedItems.ToArray())
        {
            if(item != null)
            {
                item.gameObject.SetActive(true);
            }
            yield return new WaitForSecondsRealtime(settings.timeShowing);
            if(item != null)
            {
                item.gameObject.SetActive(false);
            }
        }
        // Cooldown before the flags clear and another ShowQuests event can start a replay.
        yield return new WaitForSecondsRealtime(settings.timeUntilShowAgain);
        _showingMissions = false;
        _showingQuestCorutine = null;
    }

    public void OnMMEvent(UIEvent eventType)
    {
        if (eventType.EventType == UIEventTypes.ShowQuests)
        {
            ShowQuests();
        }
    }

    protected override void OnDisable()
    {
        base.OnDisable();
        // Resetting these lets ShowQuests start a fresh replay after the component is enabled
        // again.
        _showingMissions = false;
        _showingQuestCorutine = null;
        EventRegister.MMEventStopListening<UIEvent>(this);
    }
}
