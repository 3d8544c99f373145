/*
 * Applies saved element state to a dungeon door. Load reads the first saved state and toggles the
 * door when it is false; Save does nothing.
 */
using UnityEngine;
using MoreMountains.TopDownEngine;
using System.Collections.Generic;

public class DoorInterfaceElementSaver : IElementSaver
{
    private DungeonDoor _dungeonDoor;

    public DoorInterfaceElementSaver(DungeonDoor data)
    {
        _dungeonDoor = data;
    }

    public void Save<T>(T data)
    {
    }

    public void Load<T>(T data)
    {
        string dataToLoad = data as string;

        ElementActivateStateData elementToSet = default;
        elementToSet.elementsStateList = new SerializableList<bool>();
        elementToSet = JsonUtility.FromJson<ElementActivateStateData>(dataToLoad);

        List<bool> elementsState = elementToSet.elementsStateList.GetList();

        // Only the first entry is read, so the door's state must be the first one saved.
        bool firstState = elementsState[0];

        if (!firstState)
        {
            _dungeonDoor.ToggleDoor();
        }
    }
}
