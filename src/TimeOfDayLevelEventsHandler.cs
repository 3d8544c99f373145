/*
 * Passes each TimeOfDay event to the listed elements. An element whose GameObject carries an
 * ITimeOfDayEventElement component has TimeofDaySwitch called with the event type; any other
 * element is skipped. Listening lasts from OnEnable to OnDisable.
 */
using MoreMountains.Tools;
using UnityEngine;

public class TimeOfDayLevelEventsHandler : MonoBehaviour, MMEventListener<TimeOfDayEvent>
{
    [Header("Elements")]
    [SerializeField] protected Transform[] timeEventElements;

    protected virtual void OnEnable()
    {
        EventRegister.MMEventStartListening(this);
    }

    public void OnMMEvent(TimeOfDayEvent eventType)
    {
        foreach (Transform elem in timeEventElements)
        {
            // Looks only on the element's own GameObject and takes the first component that
            // implements the interface.
            if (elem.TryGetComponent(out ITimeOfDayEventElement timeOfDayElement))
                timeOfDayElement.TimeofDaySwitch(eventType.EventType);
        }
    }

    protected virtual void OnDisable()
    {
        EventRegister.MMEventStopListening(this);
    }
}
