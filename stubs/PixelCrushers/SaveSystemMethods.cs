// Stand-in for PixelCrushers.SaveSystemMethods (Pixel Crushers save system): the component whose methods
// save the game to a numbered slot. Here the saved game is the dialogue Lua state (variables, quests).
using PixelCrushers.DialogueSystem;
using UnityEngine;

namespace PixelCrushers
{
    public class SaveSystemMethods : MonoBehaviour
    {
        /// <summary>PlayerPrefs key prefix of the slots ("Save1", "Save2", ...).</summary>
        public const string SlotKeyPrefix = "Save";

        /// <summary>Saves the current dialogue Lua state into the given slot.</summary>
        public void SaveSlot(int slotNumber)
        {
            PlayerPrefs.SetString(SlotKeyPrefix + slotNumber, PersistentDataManager.GetSaveData());
            PlayerPrefs.Save();
        }
    }
}
