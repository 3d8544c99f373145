/*
 * Asset holding one next-level name, creatable from the asset menu.
 */
using UnityEngine;

[CreateAssetMenu(fileName = "FinisherLevel", menuName = "ScriptableObjects/Teleporter/LevelFinisher")]
public class LevelFinisherSettingsSO : ScriptableObject
{
    public string nextLevelName;
}
