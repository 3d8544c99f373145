/*
 * Maps a gender asset to its display data: the exact text "Masculino" picks entry 0, and anything
 * else picks entry 1.
 */
using UnityEngine;

[CreateAssetMenu(fileName = "GenderUISettings", menuName = "ScriptableObjects/UI/GenderSettings")]
public class SelectGenderUISettingsSO : ScriptableObject
{
    public SelectGenderData[] genderData;

    public SelectGenderData GetGenderData(GenderNameSO genderName)
    {
        // Needs at least two entries; genderIndex plays no part in the lookup.
        return this.genderData[genderName.genderName.Equals("Masculino") ? 0 : 1];
    }
}

[System.Serializable]
public class SelectGenderData
{
    public int genderIndex;
    public GenderNameSO genderName;
    public Sprite genderSprite;
}
