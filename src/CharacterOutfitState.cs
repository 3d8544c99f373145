/*
 * Holds the owned and equipped outfit IDs in a ScriptableObject and stores them as JSON in
 * PlayerPrefs under a key scoped to the current user. LoadData and SaveData create the saver with
 * no user data if InitializeSaver has not run yet. Unlock, when it adds an ID, and Equip,
 * ClearEquipped and SetState all save right away. Cleanup drops empty and repeated IDs and makes
 * sure a non-empty equipped ID appears in the unlocked list. SaveOutfitState does the
 * serialization and returns empty data when the key or the stored JSON is missing.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

[CreateAssetMenu(fileName = "CharacterOutfitState", menuName = "ScriptableObjects/Character/Outfit State")]
public class CharacterOutfitStateSO : ScriptableObject
{
    public List<string> unlockedOutfitIds = new List<string>();
    public string equippedOutfitId;
    public string savePlayerPrefReference = "SaveOutfitState";

    private SaveOutfitState _outfitDataHandler;
    private string _saveUserDataRef;

    /// <summary>
    /// Scopa os dados ao usuario atual antes de carregar ou salvar.
    /// </summary>
    public void InitializeSaver(string userData)
    {
        // The user comes from the argument first, then ManagerLogin.UserEmail, then the stored
        // "UserEmail" preference. With reference "SaveOutfitState" and user "user1", the key
        // becomes "SaveOutfitState_user1". With no user at all, the bare reference is used.
        string sessionEmail = userData;

        if (string.IsNullOrEmpty(sessionEmail))
        {
            sessionEmail = ManagerLogin.UserEmail;
        }

        if (string.IsNullOrEmpty(sessionEmail))
        {
            sessionEmail = PlayerPrefs.GetString("UserEmail", string.Empty);
        }

        _saveUserDataRef = string.IsNullOrEmpty(sessionEmail)
            ? savePlayerPrefReference
            : savePlayerPrefReference + "_" + sessionEmail;

        _outfitDataHandler = new SaveOutfitState(_saveUserDataRef);
    }

    public CharacterOutfitSaveData LoadData()
    {
        EnsureInitialized();
        CharacterOutfitSaveData loaded = _outfitDataHandler.LoadData();
        // Loading replaces the in-memory lists with the stored data. The caller gets a copy, not
        // the live list.
        ApplyData(loaded);
        return GetSaveData();
    }

    public void SaveData()
    {
        EnsureInitialized();
        Cleanup();
        _outfitDataHandler.SaveData(GetSaveData());
    }

    public bool IsUnlocked(string outfitId)
    {
        // Cleanup runs first, so an equipped ID counts as unlocked even when it was missing from
        // the list.
        Cleanup();
        return !string.IsNullOrEmpty(outfitId) && unlockedOutfitIds.Contains(outfitId);
    }

    public bool Unlock(string outfitId)
    {
        if (string.IsNullOrEmpty(outfitId))
        {
            return false;
        }

        Cleanup();

        // An ID that is already owned returns false and does not trigger a save.
        if (unlockedOutfitIds.Contains(outfitId))
        {
            return false;
        }

        unlockedOutfitIds.Add(outfitId);
        SaveData();
        return true;
    }

    public void Equip(string outfitId)
    {
        if (string.IsNullOrEmpty(outfitId))
        {
            equippedOutfitId = string.Empty;
            SaveData();
            return;
        }

        // Equipping an ID the player does not own unlocks it first. Unlock saves, and the save
        // below runs again with the equipped ID set.
        if (!IsUnlocked(outfitId))
        {
            Unlock(outfitId);
        }

        equippedOutfitId = outfitId;
        SaveData();
    }

    public void ClearEquipped()
    {
        equippedOutfitId = string.Empty;
        SaveData();
    }

    public void SetState(List<string> ownedOutfitIds, string equippedOutfit)
    {
        // Copies the caller's list, so later changes to it do not reach this state.
        unlockedOutfitIds = ownedOutfitIds != null ? new List<string>(ownedOutfitIds) : new List<string>();
        equippedOutfitId = equippedOutfit ?? string.Empty;
        Cleanup();
        SaveData();
    }

    /// <summary>
    /// Returns a fresh list, so edits to the returned data do not alter this object until it goes
    /// through SetState.
    /// </summary>
    public CharacterOutfitSaveData GetSaveData()
    {
        Cleanup();

        return new CharacterOutfitSaveData
        {
            unlockedOutfitIds = new List<string>(unlockedOutfitIds),
            equippedOutfitId = equippedOutfitId ?? string.Empty
        };
    }

    private void ApplyData(CharacterOutfitSaveData data)
    {
        if (data == null)
        {
            unlockedOutfitIds = new List<string>();
            equippedOutfitId = string.Empty;
            return;
        }

        unlockedOutfitIds = data.unlockedOutfitIds != null
            ? new List<string>(data.unlockedOutfitIds)
            : new List<string>();

        equippedOutfitId = data.equippedOutfitId ?? string.Empty;
        Cleanup();
    }

    private void Cleanup()
    {
        HashSet<string> seen = new HashSet<string>();
        List<string> sanitized = new List<string>();

        if (unlockedOutfitIds != null)
        {
            for (int i = 0; i < unlockedOutfitIds.Count; i++)
            {
                string outfitId = unlockedOutfitIds[i];
                if (string.IsNullOrEmpty(outfitId))
                {
                    continue;
                }

                // HashSet.Add returns false for repeats, so the first occurrence keeps its place.
                // For example, ["a", "", "a", "b"] becomes ["a", "b"], and an equipped "c" then
                // makes it ["a", "b", "c"].
                if (seen.Add(outfitId))
                {
                    sanitized.Add(outfitId);
                }
            }
        }

        unlockedOutfitIds = sanitized;

        if (!string.IsNullOrEmpty(equippedOutfitId) && !unlockedOutfitIds.Contains(equippedOutfitId))
        {
            unlockedOutfitIds.Add(equippedOutfitId);
        }
    }

    private void EnsureInitialized()
    {
        if (_outfitDataHandler == null)
        {
            // Falls back to the login and preference lookups in InitializeSaver.
            InitializeSaver(null);
        }
    }
}

[Serializable]
public class CharacterOutfitSaveData
{
    public List<string> unlockedOutfitIds = new List<string>();
    public string equippedOutfitId;
}

[Serializable]
public class SaveOutfitState
{
    private readonly string _playerPrefReference;

    public SaveOutfitState(string reference)
    {
        _playerPrefReference = reference;
    }

    public void SaveData(CharacterOutfitSaveData saveData)
    {
        // With no key, saving does nothing and loading returns empty data.
        if (string.IsNullOrEmpty(_playerPrefReference))
        {
            return;
        }

        string json = JsonUtility.ToJson(saveData ?? new CharacterOutfitSaveData());
        PlayerPrefs.SetString(_playerPrefReference, json);
    }

    public CharacterOutfitSaveData LoadData()
    {
        if (string.IsNullOrEmpty(_playerPrefReference))
        {
            return new CharacterOutfitSaveData();
        }

        string json = PlayerPrefs.GetString(_playerPrefReference, string.Empty);
        if (string.IsNullOrEmpty(json))
        {
            return new CharacterOutfitSaveData();
        }

        CharacterOutfitSaveData loaded = JsonUtility.FromJson<CharacterOutfitSaveData>(json);
        // If deserialization yields null, an empty record is returned, so callers never see null.
        return loaded ?? new CharacterOutfitSaveData();
    }
}
