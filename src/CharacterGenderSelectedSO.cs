/*
 * Holds the player's gender choice as an asset and persists it per user through a
 * SaveGenderSelection handler. The handler is keyed by savePlayerPrefReference joined to the
 * normalized user reference. InitializeSaver must run before SaveData, since SaveData calls the
 * handler directly. LoadData works without a handler and then returns the value already held in
 * the asset.
 */
using System;
using UnityEngine;

[CreateAssetMenu(fileName = "GenderSelection", menuName = "ScriptableObjects/Character/Gender")]
public class CharacterGenderSelectedSO : ScriptableObject
{
	public bool genderSelected;
	public int genderSelection;
    public string savePlayerPrefReference;
    public string playerActorName;
    private SaveGenderSelection _genderDataHandler;
    private string _saveUserDataRef;
    public void InitializeSaver(string userData)
    {
        // Example: prefix "Gender" and user " Player1 " give the key "Gender_player1"; every null
        // or blank user shares "Gender_UnknownUser".
        _saveUserDataRef = savePlayerPrefReference + "_" + NormalizeUserReference(userData);
        _genderDataHandler = new SaveGenderSelection(_saveUserDataRef);
    }
    public void SaveData()
    {
        _genderDataHandler.SaveData(genderSelection);
    }
    public int LoadData()
    {
        if (_genderDataHandler != null)
        {
            _genderDataHandler.LoadData();
            // The loaded value overwrites the in-memory selection, so later reads of
            // genderSelection see the saved choice.
            genderSelection = _genderDataHandler.GenderSelection;
        }
        return genderSelection;
    }
    public void RestartData()
    {
        // Resets only the in-memory fields; nothing is written until SaveData is called.
        genderSelected = false;
        genderSelection = 0;
    }
    private static string NormalizeUserReference(string userData)
    {
        return string.IsNullOrWhiteSpace(userData) ? "UnknownUser" : userData.Trim().ToLowerInvariant();
    }
}
[Serializable]
public class GenderSelectedData
{
    public bool genderSelected;
    public int genderSelection;
}
