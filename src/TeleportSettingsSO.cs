/*
 * A ScriptableObject asset that lists teleport destinations and returns one by its name asset or
 * by the string name that asset holds. Each overload builds its own lookup dictionary from
 * teleportData on its first call and reuses it afterwards, so later edits to the list are not seen
 * by an existing cache. When a name is not found, both overloads fall back to the first entry.
 */
using System.Collections.Generic;
using UnityEngine;

[CreateAssetMenu(fileName = "TeleportSettings", menuName = "ScriptableObjects/Teleporter/Settings")]
public class TeleportSettingsSO : ScriptableObject
{
    public int fadeID;

    public List<TeleportData> teleportData;

    private Dictionary<TeleportNameSO, TeleportData> _teleportDataDictionary;
    private Dictionary<string, TeleportData> _teleportNameDataDictionary;

    public TeleportData GetTeleportData(TeleportNameSO teleportName)
    {
        // The fallback is read before the lookup, so teleportData must contain at least one entry
        // or every call throws.
        TeleportData result = teleportData[0];
        if (_teleportDataDictionary == null)
        {
            _teleportDataDictionary = new Dictionary<TeleportNameSO, TeleportData>();
            foreach (TeleportData item in teleportData)
            {
                // Dictionary.Add throws on a duplicate or null teleportName, so each entry needs a
                // distinct name asset.
                _teleportDataDictionary.Add(item.teleportName, item);
            }
        }
        if (_teleportDataDictionary.TryGetValue(teleportName, out TeleportData teleportDataFound))
        {
            result = teleportDataFound;
        }
        return result;
    }
    public TeleportData GetTeleportData(string teleportName)
    {
        TeleportData result = teleportData[0];
        if (_teleportNameDataDictionary == null)
        {
            _teleportNameDataDictionary = new Dictionary<string, TeleportData>();
            foreach (TeleportData item in teleportData)
            {
                // This dictionary is keyed by the string inside each name asset, compared
                // case-sensitively, so two assets holding the same text would collide when they
                // are added.
                _teleportNameDataDictionary.Add(item.teleportName.teleportName, item);
            }
        }
        if (_teleportNameDataDictionary.TryGetValue(teleportName, out TeleportData teleportDataFound))
        {
            result = teleportDataFound;
        }
        return result;
    }
}
