using System.Collections.Generic;

[System.Serializable]
// Class that stores the state of the pickable items in any scene
public class PickableItemsStateSaveData
{
    public bool parentIsActive; // Store whether or not the parent object containing the pickable items is active
    /// <summary>
    /// A new instance starts with an empty list rather than null.
    /// </summary>
    public List<PickableItemStateData> items = new List<PickableItemStateData>(); // List of data for each pickable item

}
