using System;
using UnityEngine;

/// <summary>
/// Main menu side of the save slots: decides which save id the session plays under.
/// </summary>
public class MainMenuController : MonoBehaviour
{
    private const string SaveIdKey = "saveId";

    /// <summary>
    /// Makes the given id the current one. An empty id starts a new save under a fresh id, so
    /// GameDataSaveLoaderController.SaveId is never left empty. The id is also kept in PlayerPrefs
    /// for readers that run before any save is loaded.
    /// </summary>
    public static void SetSaveId(string id)
    {
        string saveId = string.IsNullOrEmpty(id) ? Guid.NewGuid().ToString() : id;
        GameDataSaveLoaderController.SaveId = saveId;
        PlayerPrefs.SetString(SaveIdKey, saveId);
        PlayerPrefs.Save();
    }
}
