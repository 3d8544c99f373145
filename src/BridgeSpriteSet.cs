using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Sprites and spacing for one view of a hanging bridge. Planks use plankVariants in turn, and
/// middlePlank when no variant is set.
/// </summary>
[CreateAssetMenu(fileName = "BridgeSpriteSet", menuName = "ScriptableObjects/Bridge/Sprite Set")]
public class BridgeSpriteSet : ScriptableObject
{
    [Header("Spacing")]
    public float plankWidth = 1f;
    public float ropeSegmentSpacing = 0.5f;

    [Header("Planks")]
    public Sprite leftCap;
    public Sprite rightCap;
    public Sprite middlePlank;
    public List<Sprite> plankVariants = new List<Sprite>();

    [Header("Posts and Ropes")]
    public Sprite postLeft;
    public Sprite postRight;
    public Sprite ropeSegment;
    public Sprite ropeKnot;
}
