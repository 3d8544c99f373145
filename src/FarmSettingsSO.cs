/*
 * Holds designer-set data for one farm property as a ScriptableObject asset: its identity,
 * purchase terms, task list, level sprites, live-view texture and base yield. It has no methods,
 * so any rules about these values live in the code that reads them.
 */
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Configuration SO for a single farm estate.
/// Create one instance per farm via the Assets/Create menu.
/// </summary>
[CreateAssetMenu(fileName = "FarmSettings", menuName = "ScriptableObjects/Investment/Farm/FarmSettings")]
public class FarmSettingsSO : ScriptableObject
{
    [Header("Farm Identity")]
    [Tooltip("Stable save key for this property. Leave empty to use farmName.")]
    public string propertyId;

    /// <summary>
    /// A plain string with no validation, so it can be empty or the same in two assets.
    /// </summary>
    public string farmName;

    [TextArea]
    public string farmDescription;

    [Tooltip("Icon used in inventory/menu property cards. Falls back to the current farm level sprite if empty.")]
    public Sprite propertyIcon;

    [Tooltip("Legacy investment key. Property yield no longer depends on InvestmentsStorage.")]
    public string farmNpcName;

    [Header("Acquisition")]
    [Tooltip("If true, the property starts owned without needing a purchase offer.")]
    public bool ownedByDefault;

    /// <summary>
    /// Has no Range attribute, so the Inspector accepts zero or negative costs.
    /// </summary>
    public int acquisitionCost;

    [Header("Tasks")]
    public List<FarmTaskSO> allTasks;

    [Header("Visual Progression")]
    [Tooltip("Sprites representing the farm at different upgrade levels")]
    public Sprite[] farmLevelSprites;

    /// <summary>
    /// Holds only a reference; this asset neither creates nor releases the RenderTexture.
    /// </summary>
    [Tooltip("Live camera feed texture used by farm investment UI. Assign the RenderTexture produced by this property's camera.")]
    public RenderTexture farmLiveViewTexture;

    [Header("Base Values")]
    [Tooltip("Base nightly property yield before any task upgrades. Can be negative for upkeep costs.")]
    public int baseDailyEarned;

    [Tooltip("Legacy improved baseline. Kept for existing assets that still reference it.")]
    public int improvedBaseDailyEarned;
}
