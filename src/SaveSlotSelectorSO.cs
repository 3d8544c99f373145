/*
 * Asset holding the chosen save slot number and whether a game was saved.
 */
using UnityEngine;

[CreateAssetMenu(fileName = "SlotSelector", menuName = "ScriptableObjects/SaveSystem/Slot")]
public class SaveSlotSelectorSO : ScriptableObject
{
    // Public fields
    public int slotSelected;
    public bool gameSaved;
}
