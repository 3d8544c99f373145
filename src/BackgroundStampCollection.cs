/*
 * Stores background stamp definitions as an asset and groups them by footprint for placement.
 * AddStamp builds a definition through SetData and appends it. BuildOrderedGroups skips stamps
 * that are not usable, buckets the rest by width and height, and sorts the buckets. OnValidate
 * keeps each stamp's tile array sized to its area as the inspector edits it.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Tilemaps;

/// <summary>
/// Ordered collection of background stamps.
/// </summary>
[CreateAssetMenu(fileName = "BackgroundStampCollection", menuName = "CashRPG/Tilemaps/Background Stamp Collection")]
public class BackgroundStampCollection : ScriptableObject
{
    [SerializeField] private List<BackgroundStampDefinition> stamps = new List<BackgroundStampDefinition>();

    public IReadOnlyList<BackgroundStampDefinition> Stamps => stamps;

    public BackgroundStampDefinition AddStamp(string name, int width, int height, TileBase[] tiles)
    {
        BackgroundStampDefinition stamp = new BackgroundStampDefinition();
        stamp.SetData(name, width, height, tiles);
        stamps.Add(stamp);
        return stamp;
    }

    /// <summary>
    /// Builds an ordered list of every usable stamp after pairing equal width/height footprints.
    /// Bigger footprints come first. Inside each footprint, assets keep their inspector order.
    /// </summary>
    public List<BackgroundStampFootprintGroup> BuildOrderedGroups()
    {
        Dictionary<string, BackgroundStampFootprintGroup> groupsByDimensions =
            new Dictionary<string, BackgroundStampFootprintGroup>();

        for (int i = 0; i < stamps.Count; i++)
        {
            BackgroundStampDefinition stamp = stamps[i];
            if (!stamp.IsUsable)
            {
                continue;
            }

            // Keying on "WxH" keeps 2x3 and 3x2 apart even though their areas match.
            string dimensionKey = $"{stamp.Width}x{stamp.Height}";
            if (!groupsByDimensions.TryGetValue(dimensionKey, out BackgroundStampFootprintGroup group))
            {
                group = new BackgroundStampFootprintGroup(stamp.Width, stamp.Height);
                groupsByDimensions.Add(dimensionKey, group);
            }

            group.Stamps.Add(stamp);
        }

        List<BackgroundStampFootprintGroup> orderedGroups = new List<BackgroundStampFootprintGroup>(groupsByDimensions.Values);
        // Area decides first, then width, then height, all descending; for example 4x1 (area 4)
        // precedes 3x1 and 1x3, and 3x1 precedes 1x3 because it is wider.
        orderedGroups.Sort((a, b) =>
        {
            int areaComparison = b.Area.CompareTo(a.Area);
            if (areaComparison != 0)
            {
                return areaComparison;
            }

            int widthComparison = b.Width.CompareTo(a.Width);
            if (widthComparison != 0)
            {
                return widthComparison;
            }

            return b.Height.CompareTo(a.Height);
        });

        return orderedGroups;
    }

    private void OnValidate()
    {
        // A null list is replaced and left empty, so later code can iterate it without checks.
        if (stamps == null)
        {
            stamps = new List<BackgroundStampDefinition>();
            return;
        }

        for (int i = 0; i < stamps.Count; i++)
        {
            if (stamps[i] != null)
            {
                stamps[i].EnsureTileArraySize();
            }
        }
    }
}
