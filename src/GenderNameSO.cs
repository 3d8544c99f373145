/*
 * Asset holding one gender name, which SelectGenderUISettingsSO compares by its text.
 */
using UnityEngine;

[CreateAssetMenu(fileName = "GenderName", menuName = "ScriptableObjects/Character/GenderName")]

public class GenderNameSO : ScriptableObject
{
    public string genderName;
}
