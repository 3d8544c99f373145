/*
 * Defines the property catalog asset: an editable list of entries that pair farm settings with
 * scene data. It also holds the rule that turns settings into the property id used as a storage
 * key, and GetSettings searches the list by that id without regard to case.
 */
using System.Collections.Generic;
using UnityEngine;

[System.Serializable]
public class PropertyCatalogEntry
{
    public FarmSettingsSO settings;
    public string sceneName;
    public int displayOrder;
}

[CreateAssetMenu(fileName = "PropertyCatalog", menuName = "ScriptableObjects/Investment/Farm/PropertyCatalog")]
public class PropertyCatalogSO : ScriptableObject
{
    [SerializeField] private List<PropertyCatalogEntry> properties = new List<PropertyCatalogEntry>();

    public IReadOnlyList<PropertyCatalogEntry> Properties => properties;

    public FarmSettingsSO GetSettings(string propertyId)
    {
        if (string.IsNullOrWhiteSpace(propertyId))
        {
            return null;
        }

        for (int i = 0; i < properties.Count; i++)
        {
            FarmSettingsSO settings = properties[i] != null ? properties[i].settings : null;
            if (settings == null)
            {
                continue;
            }

            // The first matching entry wins, so if two settings resolve to the same id, the later
            // one is never returned.
            if (string.Equals(GetPropertyId(settings), propertyId, System.StringComparison.OrdinalIgnoreCase))
            {
                return settings;
            }
        }

        return null;
    }

    /// <summary>
    /// Uses the trimmed propertyId if set, otherwise the trimmed farm name, otherwise the asset
    /// name unchanged. For example, a propertyId of ' Farm_A ' yields 'Farm_A', and null settings
    /// yield an empty string.
    /// </summary>
    public static string GetPropertyId(FarmSettingsSO settings)
    {
        if (settings == null)
        {
            return string.Empty;
        }

        if (!string.IsNullOrWhiteSpace(settings.propertyId))
        {
            return settings.propertyId.Trim();
        }

        if (string.IsNullOrWhiteSpace(settings.farmName))
        {
            return settings.name;
        }

        return settings.farmName.Trim();
    }
}
