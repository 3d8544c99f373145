/*
 * Sends show and hide requests for a tutorial panel through the event manager. Show and Hide both
 * fill every field of one shared static instance and then trigger it. Listeners get the tutorial
 * id, the explanation index to start from, and whether a panel that is already open should
 * restart.
 */
using MoreMountains.Tools;
using UnityEngine;

public struct TutorialPanelEvent
{
    public TutorialPanelEventType EventType;
    public string TutorialId;
    public int StartExplanationIndex;
    public bool RestartIfAlreadyOpen;

    public TutorialPanelEvent(TutorialPanelEventType eventType, string tutorialId, int startExplanationIndex, bool restartIfAlreadyOpen)
    {
        EventType = eventType;
        TutorialId = tutorialId;
        StartExplanationIndex = startExplanationIndex;
        RestartIfAlreadyOpen = restartIfAlreadyOpen;
    }

    public static void Show(string tutorialId, int startExplanationIndex = 0, bool restartIfAlreadyOpen = true)
    {
        e.EventType = TutorialPanelEventType.Show;
        e.TutorialId = tutorialId;
        e.StartExplanationIndex = startExplanationIndex;
        e.RestartIfAlreadyOpen = restartIfAlreadyOpen;
        MMEventManager.TriggerEvent(e);
    }

    public static void Hide()
    {
        e.EventType = TutorialPanelEventType.Hide;
        // Hide resets every field, so no id or index left over from an earlier Show reaches
        // listeners.
        e.TutorialId = string.Empty;
        e.StartExplanationIndex = 0;
        e.RestartIfAlreadyOpen = true;
        MMEventManager.TriggerEvent(e);
    }

    static TutorialPanelEvent e;
}
