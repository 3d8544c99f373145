using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Tilemaps;

/// <summary>
/// Fixed rectangular background footprint. Define it in base cells.
/// </summary>
[Serializable]
public class BackgroundStampDefinition
{
    [SerializeField] private string stampName = "New Stamp";
    [Min(1)][SerializeField] private int width = 1;
    [Min(1)][SerializeField] private int height = 1;
    [Tooltip("Extra cells this stamp must stay away from any boundary or collision edge.")]
    [Min(0)][SerializeField] private int minimumDistanceFromBoundary;
    [Tooltip("Maximum distance this stamp can be from a boundary. Use -1 for no limit.")]
    [SerializeField] private int maximumDistanceFromBoundary = -1;
    [Tooltip("Relative chance of choosing this stamp among others with the same footprint.")]
    [Min(0f)][SerializeField] private float placementWeight = 1f;
    [Tooltip("If enabled, this stamp only fits when the footprint touches the map boundary/collision edge.")]
    [SerializeField] private bool requireBoundaryContact;
    [Tooltip("If boundary contact is required, the touched sides must stay within this mask.")]
    [SerializeField] private BackgroundBoundarySide allowedBoundaryContactSides =
        BackgroundBoundarySide.Left | BackgroundBoundarySide.Right | BackgroundBoundarySide.Bottom | BackgroundBoundarySide.Top;
    /// <summary>
    /// Index is row*width+column with row 0 at the bottom. Example: in a 3x2 stamp the top-left
    /// cell is index 3.
    /// </summary>
    [Tooltip("Assign tiles row by row, from bottom-left to top-right.")]
    [SerializeField] private TileBase[] tiles = new TileBase[1];

    /// <summary>Display name shown in the inspector list.</summary>
    public string StampName => string.IsNullOrWhiteSpace(stampName) ? "Unnamed Stamp" : stampName;
    /// <summary>Width in base cells, never less than 1.</summary>
    public int Width => Mathf.Max(1, width);
    /// <summary>Height in base cells, never less than 1.</summary>
    public int Height => Mathf.Max(1, height);
    /// <summary>Total number of cells covered by the stamp.</summary>
    public int Area => Width * Height;
    /// <summary>Minimum required empty space between this stamp and any boundary.</summary>
    public int MinimumDistanceFromBoundary => Mathf.Max(0, minimumDistanceFromBoundary);
    /// <summary>Maximum allowed distance to a boundary. Negative means unlimited.</summary>
    public int MaximumDistanceFromBoundary => maximumDistanceFromBoundary;
    /// <summary>Weighted placement chance among stamps with the same footprint.</summary>
    public float PlacementWeight => Mathf.Max(0.0001f, placementWeight);
    /// <summary>Whether the stamp must touch a boundary edge.</summary>
    public bool RequireBoundaryContact => requireBoundaryContact;
    /// <summary>Sides where touching is allowed when boundary contact is required.</summary>
    public BackgroundBoundarySide AllowedBoundaryContactSides => allowedBoundaryContactSides;
    public TileBase[] Tiles => tiles;

    /// <summary>
    /// True only when the array length equals Area and at least one entry is set; an empty or
    /// all-null array makes the stamp unusable.
    /// </summary>
    public bool IsUsable
    {
        get
        {
            if (tiles == null || tiles.Length != Area)
            {
                return false;
            }

            for (int i = 0; i < tiles.Length; i++)
            {
                if (tiles[i] != null)
                {
                    return true;
                }
            }

            return false;
        }
    }

    /// <summary>
    /// On a size change the old tiles are copied by flat index, not by row and column. Shrinking
    /// keeps the first entries, growing pads with nulls, so rows shift when the width changes.
    /// </summary>
    public void EnsureTileArraySize()
    {
        int expectedLength = Area;
        if (tiles != null && tiles.Length == expectedLength)
        {
            return;
        }

        TileBase[] resized = new TileBase[expectedLength];
        if (tiles != null)
        {
            Array.Copy(tiles, resized, Mathf.Min(tiles.Length, resized.Length));
        }

        tiles = resized;
    }

    public void SetData(string newName, int newWidth, int newHeight, TileBase[] newTiles)
    {
        stampName = string.IsNullOrWhiteSpace(newName) ? "Unnamed Stamp" : newName;
        width = Mathf.Max(1, newWidth);
        height = Mathf.Max(1, newHeight);
        // Cloned so later changes to the caller's array don't reach the stamp. A null array gives
        // an empty grid of the right size.
        tiles = newTiles != null ? (TileBase[])newTiles.Clone() : new TileBase[Area];
        // Resizes input tiles that don't match width*height.
        EnsureTileArraySize();
    }
}

/// <summary>
/// Stamps that share one exact width and height, in collection order; filled by BuildOrderedGroups.
/// </summary>
[Serializable]
public class BackgroundStampFootprintGroup
{
    public int Width { get; }
    public int Height { get; }
    public int Area => Width * Height;
    public List<BackgroundStampDefinition> Stamps { get; }

    public BackgroundStampFootprintGroup(int width, int height)
    {
        Width = width;
        Height = height;
        Stamps = new List<BackgroundStampDefinition>();
    }
}
