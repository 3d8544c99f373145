/*
 * Triggers an MMGameEvent named by the save or load event asset, with saving run inside a JSON
 * save batch.
 */
using MoreMountains.Tools;
using UnityEngine;

public class SaveDataManager : MonoBehaviour
{
    [Header("Settings")]
    [SerializeField] private SaveDataEventsSO saveGameEventReference;
    [SerializeField] private SaveDataEventsSO loadGameEventReference;

    public void SaveGame()
    {
        MMSaveLoadManagerMethodJson.BeginBatch();
        try
        {
            MMEventManager.TriggerEvent(new MMGameEvent(saveGameEventReference.eventName));
        }
        finally
        {
            // Placed in finally so the batch closes even if a listener throws.
            MMSaveLoadManagerMethodJson.EndBatch();
        }
    }

    public void LoadGame()
    {
        MMEventManager.TriggerEvent(new MMGameEvent(loadGameEventReference.eventName));
    }



}
