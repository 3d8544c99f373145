/*
 * Data types for an outfit: per-gender sets of replacement sprite groups, plus validation against
 * a canonical appearance asset. TryValidate checks the canonical asset, then compares each
 * gender's outfit groups with the canonical groups of the same id. Matching groups need non-empty,
 * null-free sprite arrays of equal length. OutfitSpriteGroupRules decides which groups must be
 * present, and other groups are checked only when supplied. The male set is required, while the
 * female set may be absent.
 */
using System;
using System.Collections.Generic;
using MoreMountains.TopDownEngine;
using UnityEngine;

public static class OutfitSpriteGroupRules
{
    /// <summary>
    /// Idle, Run and DamageDead are the groups whose absence counts as a validation error.
    /// </summary>
    public static bool IsRequired(OutfitSpriteGroupId groupId)
    {
        return groupId == OutfitSpriteGroupId.Idle
            || groupId == OutfitSpriteGroupId.Run
            || groupId == OutfitSpriteGroupId.DamageDead;
    }
}

[Serializable]
public class OutfitReplacementGroup
{
    public OutfitSpriteGroupId groupId;
    public Sprite[] sprites;
}

[Serializable]
public class OutfitReplacementVisualSet
{
    public OutfitReplacementGroup[] groups;

    /// <summary>
    /// Returns the first group with the id and skips null entries. A null groups array or no match
    /// yields false and a null group.
    /// </summary>
    public bool TryGetGroup(OutfitSpriteGroupId groupId, out OutfitReplacementGroup outfitSpriteGroup)
    {
        if (groups != null)
        {
            for (var i = 0; i < groups.Length; i++)
            {
                if (groups[i] != null && groups[i].groupId == groupId)
                {
                    outfitSpriteGroup = groups[i];
                    return true;
                }
            }
        }

        outfitSpriteGroup = null;
        return false;
    }
}

[CreateAssetMenu(fileName = "OutfitDefinition", menuName = "ScriptableObjects/Character/Outfit Definition")]
public class OutfitDefinitionSO : ScriptableObject
{
    public string outfitId;
    public string displayName;
    public Sprite icon;
    public CharacterCanonicalAppearanceSO canonicalAppearance;
    public OutfitReplacementVisualSet male;
    public OutfitReplacementVisualSet female;

    public OutfitReplacementVisualSet GetVisualSet(int genderIndex)
    {
        // Index 0 selects the male set, and any other value, including negatives, selects the
        // female set.
        return genderIndex == 0 ? male : female;
    }

    public CanonicalGenderVisualSet GetCanonicalVisualSet(int genderIndex)
    {
        // Null when no canonical appearance is assigned; otherwise the same index is passed on.
        return canonicalAppearance != null ? canonicalAppearance.GetVisualSet(genderIndex) : null;
    }

    public bool TryValidate(out List<string> errors)
    {
        errors = new List<string>();
        // A missing canonical asset returns at once with that single error, because the per-gender
        // checks need it.
        if (canonicalAppearance == null)
        {
            errors.Add("Canonical appearance is missing.");
            return false;
        }
        else
        {
            List<string> canonicalErrors;
            // Canonical errors are prefixed and collected, but they do not stop the outfit checks
            // that follow.
            if (!canonicalAppearance.TryValidate(out canonicalErrors))
            {
                for (var i = 0; i < canonicalErrors.Count; i++)
                {
                    errors.Add("Canonical: " + canonicalErrors[i]);
                }
            }
        }

        // The last argument marks only the male set as required, so a missing female set or female
        // canonical set adds no error.
        ValidateVisualSet("Male", male, canonicalAppearance.male, errors, true);
        ValidateVisualSet("Female", female, canonicalAppearance.female, errors, false);

        return errors.Count == 0;
    }

    private static void ValidateVisualSet(
        string label,
        OutfitReplacementVisualSet visualSet,
        CanonicalGenderVisualSet canonicalVisualSet,
        List<string> errors,
        bool isRequiredVisualSet)
    {
        // A set with no groups counts as missing.
        if (visualSet == null || IsEmpty(visualSet))
        {
            if (isRequiredVisualSet)
            {
                errors.Add(label + ": visual set is missing.");
            }

            return;
        }

        if (canonicalVisualSet == null)
        {
            if (isRequiredVisualSet)
            {
                errors.Add(label + ": canonical visual set is missing.");
            }

            return;
        }

        // Walks every enum value. For each group present in both sets, both arrays must be
        // non-null, non-empty and equal in length. For example, 6 canonical sprites against 5
        // outfit sprites reports a count mismatch and skips the per-sprite checks.
        var values = Enum.GetValues(typeof(OutfitSpriteGroupId));
        for (var i = 0; i < values.Length; i++)
        {
            var groupId = (OutfitSpriteGroupId)values.GetValue(i);
            var isRequiredGroup = OutfitSpriteGroupRules.IsRequired(groupId);

            OutfitReplacementGroup outfitGroup;
            if (!visualSet.TryGetGroup(groupId, out outfitGroup))
            {
                if (isRequiredGroup)
                {
                    errors.Add(label + ": missing group " + groupId + ".");
                }
                continue;
            }

            CanonicalSpriteGroup canonicalGroup;
            if (!canonicalVisualSet.TryGetGroup(groupId, out canonicalGroup))
            {
                if (isRequiredGroup)
                {
                    errors.Add(label + ": canonical group " + groupId + " is missing.");
                }
                continue;
            }

            // Array problems are reported even for optional groups, because those groups were
            // supplied.
            if (canonicalGroup.baseSprites == null || outfitGroup.sprites == null)
            {
                errors.Add(label + ": group " + groupId + " has null sprite arrays.");
                continue;
            }

            if (canonicalGroup.baseSprites.Length == 0 || outfitGroup.sprites.Length == 0)
            {
                errors.Add(label + ": group " + groupId + " is empty.");
                continue;
            }

            if (canonicalGroup.baseSprites.Length != outfitGroup.sprites.Length)
            {
                errors.Add(label + ": group " + groupId + " count mismatch (" + canonicalGroup.baseSprites.Length + " vs " + outfitGroup.sprites.Length + ").");
                continue;
            }

            // Null slots are reported for each index on both sides, so one index may add two
            // errors.
            for (var spriteIndex = 0; spriteIndex < canonicalGroup.baseSprites.Length; spriteIndex++)
            {
                if (canonicalGroup.baseSprites[spriteIndex] == null)
                {
                    errors.Add(label + ": canonical sprite " + groupId + " " + spriteIndex + " is null.");
                }

                if (outfitGroup.sprites[spriteIndex] == null)
                {
                    errors.Add(label + ": group " + groupId + " sprite " + spriteIndex + " is null.");
                }
            }
        }
    }

    private static bool IsEmpty(OutfitReplacementVisualSet visualSet)
    {
        return visualSet.groups == null || visualSet.groups.Length == 0;
    }
}
