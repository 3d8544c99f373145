/*
 * Provides two Inspector buttons for clearing saved test data. One deletes a single PlayerPrefs
 * key formed from "GameData" and the configured user string. The other wipes all PlayerPrefs,
 * resets Dialogue System and MoreMountains persistence, and deletes three save folders for the
 * current user.
 */
using InEditorCustom.Interaction;
using MoreMountains.Tools;
using PixelCrushers.DialogueSystem;
using UnityEngine;
public class TestButtons : MonoBehaviour
{
    private const string _saveInventoryFolder = "InventoryEngine";
    private const string _uuidKey = "GameUUID";
    [SerializeField] private string userEmail = "tester@mail.example";


    [InspectorButton(nameof(PressForDeleteUserPlayerPrefs))]
    [SerializeField] string pressForDeleteCurrentPrefs;

    [InspectorButton(nameof(PressForDeleteUsersPrefs))]
    [SerializeField] string pressForDeleteAllPrefsPrefs;

    void PressForDeleteUserPlayerPrefs()
    {
        // Only this one key is removed; other PlayerPrefs keys and all save folders are left
        // untouched.
        PlayerPrefs.DeleteKey("GameData" + userEmail);
        Debug.Log("Prefs deleted");
    }

    string _saveDialogueSystemFolder = "DialogueSystem";
    void PressForDeleteUsersPrefs()
    {
        PlayerPrefs.DeleteAll();
        // The user folder name is read before the persistence reset runs. That same name is then
        // used under the game-data root, the DialogueSystem root and the InventoryEngine root.
        string gameDataFolder = MMPersistentSingleton<MMPersistenceManager>.Instance.GetUserFolderName();
        string dialogueSystemFolder = _saveDialogueSystemFolder + "/" + MMPersistentSingleton<MMPersistenceManager>.Instance.GetUserFolderName();
        string inventorySystemFolder = _saveInventoryFolder + "/" + MMPersistentSingleton<MMPersistenceManager>.Instance.GetUserFolderName();
        PersistentDataManager.Reset();
        MMPersistentSingleton<MMPersistenceManager>.Instance.ResetPersistence();
        // The in-memory resets run first, and then the three save folders are deleted from disk.
        MMSaveLoadManager.DeleteSaveFolder(inventorySystemFolder);
        MMSaveLoadManager.DeleteSaveFolder(dialogueSystemFolder);
        MMSaveLoadManager.DeleteSaveFolder(gameDataFolder);
        Debug.Log("All Prefs and data deleted");
    }
}
