/*
 * Asset that holds a list of outfit definitions and looks one up by its outfitId.
 */
using System.Collections.Generic;
using MoreMountains.TopDownEngine;
using UnityEngine;

[CreateAssetMenu(fileName = "OutfitCatalog", menuName = "ScriptableObjects/Character/Outfit Catalog")]
public class OutfitCatalogSO : ScriptableObject
{
    public List<OutfitDefinitionSO> outfits = new List<OutfitDefinitionSO>();

    public OutfitDefinitionSO GetById(string outfitId)
    {
        if (string.IsNullOrEmpty(outfitId))
        {
            return null;
        }

        // Linear scan that returns the first non-null match, so a duplicate id resolves to the
        // earlier entry. Null or empty ids and misses return null.
        for (var i = 0; i < outfits.Count; i++)
        {
            var outfit = outfits[i];
            if (outfit != null && outfit.outfitId == outfitId)
            {
                return outfit;
            }
        }

        return null;
    }
}
