/*
 * Makes the Teleporter on this GameObject usable only by day: any switch to a TimeOfDay other than
 * Day sets Activable to false.
 */
using GallaTix.FuryCash.Handlers;
using MoreMountains.TopDownEngine;
using UnityEngine;

public class TeleporterTimeElement : MonoBehaviour, ITimeOfDayEventElement
{
    protected Teleporter _teleporter;
    private void Awake()
    {
        // With no Teleporter on this object, the reference stays null and later switches are
        // ignored.
        _teleporter = GetComponent<Teleporter>();
    }

    public void TimeofDaySwitch(TimeOfDay timeofDay)
    {
        if (_teleporter != null)
        {
            _teleporter.Activable = timeofDay == TimeOfDay.Day;
        }
    }

}
