/*
 * Picks a user folder when constructed: the persistence manager's folder if one exists, else the
 * PlayerPrefs email, else "MMSaveLoadManager". It also points Inventory's static save folder at
 * that user, and builds file and folder names from it.
 */
using System;
using UnityEngine;
using UnityEngine.SceneManagement;
using MoreMountains.Tools;
using MoreMountains.InventoryEngine;

[Serializable]
public class SaveFileAndFolderGetter
{
    private string _gameObjectName;
    private string _userFolderName;

    public SaveFileAndFolderGetter(string gameObjectName)
    {
        _gameObjectName = gameObjectName;
        string userEmail = PlayerPrefs.GetString("UserEmail", string.Empty);

        if (MMPersistentSingleton<MMPersistenceManager>.HasInstance)
        {
            _userFolderName = MMPersistentSingleton<MMPersistenceManager>.Instance.GetUserFolderName();
        }
        else if (!string.IsNullOrEmpty(userEmail))
        {
            _userFolderName = userEmail;
        }
        else
        {
            _userFolderName = "MMSaveLoadManager";
        }

        // This field is static, so every Inventory uses this folder after construction.
        MoreMountains.InventoryEngine.Inventory._saveFolderName = "InventoryEngine/" + _userFolderName;
    }

    public string DetermineSaveName(string saveFileExtension)
    {
        return _gameObjectName + "_" + saveFileExtension;
    }

    public string DetermineUserNameFolder(string saveFolderName)
    {
        // Plain concatenation: "Saves/" with "MMSaveLoadManager" gives "Saves/MMSaveLoadManager",
        // so any separator must already be in saveFolderName.
        return saveFolderName + _userFolderName;
    }
}
