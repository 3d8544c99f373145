/*
 * Asset that maps a Dialogue System quest state to the icon shown for it in the minimap mission
 * list.
 */
using System.Collections.Generic;
using PixelCrushers.DialogueSystem;
using UnityEngine;

[CreateAssetMenu(fileName = "MinimapMission", menuName = "ScriptableObjects/Minimap/MissionSettings")]
public class MinimapMissionSettingsSO : ScriptableObject
{
    public string missionTitle;
    public Sprite backgroundSprite;
    public MinimapMissionData[] missionsData;
    private Dictionary<QuestState, MinimapMissionData> _missionDataMap;

    public MinimapMissionData GetMinimapMissionData(QuestState state)
    {
        MinimapMissionData data = new MinimapMissionData();
        if (_missionDataMap == null)
        {
            _missionDataMap = new Dictionary<QuestState, MinimapMissionData>();
            foreach (var item in missionsData)
            {
                _missionDataMap.Add(item.questState, item);
            }
        }
        if (_missionDataMap.ContainsKey(state))
        {
            data = _missionDataMap[state];
        }
        else
        {
            // States with no entry fall back to the first entry, so the array needs at least one.
            data = missionsData[0];
        }
        return data;
    }
}

[System.Serializable]
public class MinimapMissionData
{
    public QuestState questState;
    public Sprite questStateIcon;
}
