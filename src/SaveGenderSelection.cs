/*
 * Keeps one integer selection in memory and mirrors it to PlayerPrefs under the key given at
 * construction; a null or empty key turns both saving and loading into no-ops, leaving the value
 * at 0.
 */
using System;
using UnityEngine;

[Serializable]
public class SaveGenderSelection 
{
    private string _playerPrefReference;
    private int _genderSelection;
    public int GenderSelection => _genderSelection;

    public SaveGenderSelection(string reference)
    {
        _playerPrefReference = reference;
        _genderSelection = 0;
    }
    public void SaveData(int selection)
    {
        if (!string.IsNullOrEmpty(_playerPrefReference))
        {
            _genderSelection = selection;
            PlayerPrefs.SetInt(_playerPrefReference,selection);
        }
    }

    public void LoadData()
    {
        if (!string.IsNullOrEmpty(_playerPrefReference))
        {
            // A missing key keeps the current value instead of reading the PlayerPrefs default.
            if (!PlayerPrefs.HasKey(_playerPrefReference))
                return;
            _genderSelection = PlayerPrefs.GetInt(_playerPrefReference);
        }
    }
}
