/*
 * Holds reference sprite sets for a male and a female appearance, each a list of sprite groups
 * identified by OutfitSpriteGroupId. TryValidate walks every group id for both sets and collects
 * readable error strings rather than throwing. The female set may be left empty without an error,
 * while the male set must be present.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

[CreateAssetMenu(fileName = "CharacterCanonicalAppearance", menuName = "ScriptableObjects/Character/Canonical Appearance")]
public class CharacterCanonicalAppearanceSO : ScriptableObject
{
    public CanonicalGenderVisualSet male;
    public CanonicalGenderVisualSet female;

    public CanonicalGenderVisualSet GetVisualSet(int genderIndex)
    {
        // Index 0 selects male; every other value, negatives included, selects female.
        return genderIndex != 0 ? female : male;
    }

    public bool TryValidate(out List<string> errors)
    {
        errors = new List<string>();
        ValidateVisualSet("Male", male, errors);
        ValidateVisualSet("Female", female, errors);
        // Errors from both sets accumulate in one list, and the result is true only when none were
        // added.
        return errors.Count == 0;
    }

    private static void ValidateVisualSet(string label, CanonicalGenderVisualSet visualSet, List<string> errors)
    {
        // A null set and a set with no groups are treated alike, and only the male one reports it.
        if (visualSet == null || IsEmpty(visualSet))
        {
            if (label == "Male")
            {
                errors.Add($"{label}: visual set is missing.");
            }
            return;
        }

        // Every OutfitSpriteGroupId value is checked. A missing group is an error only when the
        // rules mark it required, but a group that exists and is empty is always an error.
        foreach (OutfitSpriteGroupId groupId in Enum.GetValues(typeof(OutfitSpriteGroupId)))
        {
            var required = OutfitSpriteGroupRules.IsRequired(groupId);
            if (!visualSet.TryGetGroup(groupId, out var group))
            {
                if (required)
                {
                    errors.Add($"{label}: missing group {groupId}.");
                }
                continue;
            }

            if (group.baseSprites == null || group.baseSprites.Length == 0)
            {
                errors.Add($"{label}: group {groupId} is empty.");
                continue;
            }

            for (var i = 0; i < group.baseSprites.Length; i++)
            {
                if (group.baseSprites[i] == null)
                {
                    // Each null slot is reported with its index, so a four-sprite group with two
                    // gaps adds two errors.
                    errors.Add($"{label}: group {groupId} sprite {i} is null.");
                }
            }
        }
    }

    private static bool IsEmpty(CanonicalGenderVisualSet visualSet)
    {
        return visualSet.groups == null || visualSet.groups.Length == 0;
    }
}

[Serializable]
public class CanonicalGenderVisualSet
{
    public CanonicalSpriteGroup[] groups;

    public bool TryGetGroup(OutfitSpriteGroupId groupId, out CanonicalSpriteGroup canonicalSpriteGroup)
    {
        if (groups != null)
        {
            for (var i = 0; i < groups.Length; i++)
            {
                var entry = groups[i];
                // Returns the first matching non-null entry. Later entries with the same id are
                // never seen, by validation either.
                if (entry != null && entry.groupId == groupId)
                {
                    canonicalSpriteGroup = entry;
                    return true;
                }
            }
        }

        canonicalSpriteGroup = null;
        return false;
    }
}

[Serializable]
public class CanonicalSpriteGroup
{
    public OutfitSpriteGroupId groupId;
    public Sprite[] baseSprites;
}
