/*
 * Sends a tutorial type through MMEventManager; Trigger writes it into one shared static instance
 * and broadcasts that instance.
 */
using MoreMountains.Tools;

/// <summary>
/// Define the struct of Tutorial Actions
/// </summary>
public struct MinigameTutorialEvent
{
    public MinigameTutorialType EventType;
    static MinigameTutorialEvent e;
    
    public MinigameTutorialEvent(MinigameTutorialType tutorialAction) {
        EventType = tutorialAction;
    }
    
    public static void Trigger(MinigameTutorialType tutorialAction)
    {
        e.EventType = tutorialAction;
        MMEventManager.TriggerEvent(e);
    }
}
