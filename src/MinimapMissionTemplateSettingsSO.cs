/*
 * Asset holding mission entry layout numbers; heightScaler turns description character count into
 * height.
 */
using UnityEngine;

[CreateAssetMenu(fileName = "MissionTemplateSettings", menuName = "ScriptableObjects/Minimap/MissionTemplate")]
public class MinimapMissionTemplateSettingsSO : ScriptableObject
{
    public float minHeight;
    public float heightScaler;    
}
