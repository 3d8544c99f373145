/*
 * Reads and writes the selected slot and saved flag on a shared SaveSlotSelectorSO asset, so every
 * holder of that asset sees the changes.
 */
using UnityEngine;

public class SaveSlotSelector : MonoBehaviour
{
    [Header("Settings")]
    [SerializeField] private SaveSlotSelectorSO _slotSelected;

    public bool GameSaved => _slotSelected.gameSaved;

    public void SetSlot(int slot)
    {
        _slotSelected.slotSelected = slot;
    }

    public void SetSaveGame(bool saveGame)
    {
        _slotSelected.gameSaved = saveGame;
    }
}
