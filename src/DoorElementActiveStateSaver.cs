/*
 * Restores saved element states through the base class, then a door loader, created on first load,
 * reads the same data to set the door.
 */
using MoreMountains.Tools;
using MoreMountains.TopDownEngine;
using UnityEngine;

public class DoorElementActiveStateSaver : ElementActiveStateSaver
{
    [Header("Dependencies")]
    [SerializeField] protected DungeonDoor dungeonDoor;

    protected IElementSaver _storageDoor;

    private void Awake()
    {
    }

    public override void OnLoad(string data)
    {
        base.OnLoad(data);

        if (_storageDoor == null)
        {
            _storageDoor = new DoorInterfaceElementSaver(dungeonDoor);
        }

        _storageDoor.Load(data);
    }
}
