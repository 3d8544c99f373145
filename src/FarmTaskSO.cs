/*
 * Defines a designer-made asset for one farm task: its coin and item costs, prerequisite quest and
 * tasks, completion delay, income reward, completion text and valuation overrides, plus a
 * serializable item-and-quantity pair for material costs. The methods only read these fields.
 * Material checks all go through TryGetFirstValidMaterial, which HasMaterialRequirement reuses.
 */
using UnityEngine;
using System.Collections.Generic;

/// <summary>
/// ScriptableObject defining a single farm upkeep / investment task.
/// Create via Assets > Create > ScriptableObjects > Investment > Farm > FarmTask.
/// </summary>
[CreateAssetMenu(fileName = "FarmTask", menuName = "ScriptableObjects/Investment/Farm/FarmTask")]
public class FarmTaskSO : ScriptableObject
{
    [Header("Identity")]
    public string taskId;
    public string taskName;

    [TextArea]
    public string description;

    public Sprite taskIcon;

    [Header("Type")]
    public FarmTaskType taskType;

    [Header("Requirements")]
    public int coinsCost;
    public List<FarmTaskMaterial> materials;
    public string prerequisiteQuestName;
    public List<FarmTaskSO> prerequisiteTasks;

    [Header("Timing")]
    [Tooltip("0 = instant completion, >0 = takes this many in-game nights after payment")]
    public int daysToComplete = 0;

    [Header("Rewards")]
    public int dailyEarnedIncrease;

    [Header("Narrative")]
    [TextArea]
    public string completionMessage;

    [Header("Valuation")]
    [Tooltip("Multiplier applied to this task's nominal paid value when calculating property net worth. Values below 0 use the investment section default.")]
    public float valuationPremiumMultiplier = -1f;

    [Tooltip("Flat property value increase for item-only tasks with no item store value. Values below 0 use the investment section default.")]
    public int itemOnlyValuationPremium = -1;

    public bool HasCoinRequirement()
    {
        // A zero or negative cost counts as no coin requirement.
        return coinsCost > 0;
    }

    /// <summary>
    /// Scans materials in list order and returns the first entry that is non-null, has an item and
    /// has a quantity above zero. A null, empty or all-invalid list returns false with material
    /// left null. Example: entries [null, (item, 0), (item, 3)] return the third.
    /// </summary>
    public bool TryGetFirstValidMaterial(out FarmTaskMaterial material)
    {
        material = null;

        if (materials == null)
            return false;

        for (int i = 0; i < materials.Count; i++)
        {
            FarmTaskMaterial candidate = materials[i];
            if (candidate == null)
                continue;
            if (candidate.item == null)
                continue;
            if (candidate.quantity <= 0)
                continue;

            material = candidate;
            return true;
        }

        return false;
    }

    /// <summary>
    /// True only when TryGetFirstValidMaterial finds an entry, so invalid entries never count as a
    /// requirement.
    /// </summary>
    public bool HasMaterialRequirement()
    {
        FarmTaskMaterial material;
        return TryGetFirstValidMaterial(out material);
    }
}

/// <summary>
/// A material requirement: an inventory item and the quantity needed.
/// </summary>
[System.Serializable]
public class FarmTaskMaterial
{
    public MoreMountains.InventoryEngine.InventoryItem item;
    public int quantity;
}
