/*
 * Builds a hanging plank bridge between two anchor transforms as sprite GameObjects under a
 * "GeneratedBridge" child, in edit mode or play mode. Build clears any previous result, creates
 * that root, then lays caps, planks, post pairs and two side ropes, and finally adds a traversal
 * box collider and two side edge colliders. While building, plank transforms and rope pieces are
 * gathered in two lists, which WireSway copies into a HangingBridgeSway component. ApplyViewOffset
 * and GetRopePoint define one sagging curve that the planks, ropes, edge colliders and the gizmo
 * preview all follow.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Serialization;

/// <summary>
/// Procedurally assembles a hanging plank bridge from a BridgeSpriteSet.
/// Place two anchor Transforms in the scene, assign a sprite set for the target view,
/// then use "Build Bridge" from the component context menu.
/// </summary>
[ExecuteAlways]
public class HangingBridgeBuilder : MonoBehaviour
{
    /// <summary>
    /// Both anchors must be set before Build does anything; their world positions fix the span,
    /// direction and angle of the whole bridge.
    /// </summary>
    [Header("Anchors")]
    [Tooltip("Place an empty child GameObject at the bridge start")]
    public Transform anchorStart;
    [Tooltip("Place an empty child GameObject at the bridge end")]
    public Transform anchorEnd;

    /// <summary>
    /// viewType chooses which of the three sprite sets ActiveSet returns and which sag shape
    /// ApplyViewOffset uses.
    /// </summary>
    [Header("View & Sprites")]
    public BridgeViewType viewType;
    public BridgeSpriteSet topDownSprites;
    public BridgeSpriteSet diagonalSprites;
    public BridgeSpriteSet sideViewSprites;

    [Header("Shape")]
    [Range(0f, 2f)]
    [Tooltip("How much the bridge droops at the center. Keep this low for TopDown.")]
    public float catenarySag = 0.3f;
    /// <summary>
    /// Offset along the span's normal for the ropes, posts and side edge colliders; the positive
    /// side is "Left" and the negated side is "Right".
    /// </summary>
    [Min(0f)]
    [Tooltip("Distance from the bridge centerline to each generated side rope.")]
    public float ropeHalfWidth = 0.45f;
    /// <summary>
    /// A post pair is placed at each plank whose index is a multiple of this; with 3 and 8 planks,
    /// posts sit at planks 0, 3 and 6.
    /// </summary>
    [Min(1)] public int postEveryPlanks = 3;

    [Header("Rendering")]
    public string sortingLayerName = "Environment";
    public int sortingOrder = 2;

    [Header("Collision")]
    public bool createTraversalCollider = true;
    /// <summary>
    /// x scales the span length and y is an absolute height: a 5-unit span with (1, 0.85) gives a 5
    /// by 0.85 box.
    /// </summary>
    public Vector2 colliderSize = new Vector2(1f, 0.85f);
    public bool colliderIsTrigger = true;
    /// <summary>
    /// Only values 0 to 31 are applied, since those are the valid layer indices; anything else
    /// leaves the new object on layer 0.
    /// </summary>
    [Tooltip("-1 leaves the generated collider on the default layer. Otherwise assign the bridge walkable layer index.")]
    public int traversalColliderLayer = -1;
    /// <summary>
    /// When this mask is empty, BuildTraversalCollider passes a mask holding only the collider's
    /// own layer instead.
    /// </summary>
    public LayerMask bridgeGroundMask;
    public LayerMask bridgeObstaclesMask;
    public LayerMask ignoreWhileOnBridgeMask;
    public bool addTraversalZone = true;
    public int heightZonePriority = 10;
    public bool overridePlayerSortingOnBridge;
    public string bridgePlayerSortingLayer = "Characters";
    public int bridgePlayerSortingOrderOffset = 10;
    public bool createSideEdgeColliders = true;
    [Tooltip("-1 leaves side edge colliders on the default layer. Set this to your bridge/upper obstacle layer.")]
    public int sideEdgeColliderLayer = -1;
    [Min(0f)] public float sideEdgeRadius = 0.18f;
    [Range(2, 64)] public int sideEdgeSamples = 16;

    /// <summary>
    /// These values are only copied into HangingBridgeSway by WireSway, so edits take effect on the
    /// next Build.
    /// </summary>
    [Header("Sway")]
    public bool addSway = true;
    public float idleAmplitude = 0.04f;
    public float playerAmplitude = 0.12f;
    [FormerlySerializedAs("swayFrequency")]
    public float idleFrequency = 1.2f;
    public float playerFrequency = 1.8f;
    public float waveCycles = 1.5f;

    // Phase-2 body rock. Layered on top of the wave so the bridge has both rope wave motion and whole-structure sway.
    public bool wholeBridgeRock = true;
    public float idleRockAmplitude = 0.015f;
    public float playerRockAmplitude = 0.06f;
    public float idleRockFrequency = 0.7f;
    public float playerRockFrequency = 1.1f;
    public float rockRotationDegrees = 1.5f;

    [Header("Preview")]
    public bool showPreview = true;
    public Color previewDeckColor = new Color(0.2f, 0.9f, 1f, 0.75f);
    public Color previewRopeColor = new Color(1f, 0.75f, 0.2f, 0.85f);
    public Color previewColliderColor = new Color(0.4f, 1f, 0.35f, 0.6f);
    [Range(4, 64)] public int previewRopeSamples = 24;

    /// <summary>
    /// Set by Build and reset to 0 by ClearBridge.
    /// </summary>
    [HideInInspector] public int lastBuiltPlankCount;

    // Internal
    private readonly List<Transform> _planks = new List<Transform>();
    /// <summary>
    /// Rope segments and knots with their 0..1 position along the span, passed to the sway
    /// component apart from the planks.
    /// </summary>
    private readonly List<HangingBridgeSway.SwaySegment> _visualSwaySegments = new List<HangingBridgeSway.SwaySegment>();
    /// <summary>
    /// Parent for everything Build spawns; helpers fall back to this object's own transform when it
    /// is null.
    /// </summary>
    private Transform _generatedRoot;

    // ---------------------------------------------------------------
    // Public API (call from inspector context menu or another script)
    // ---------------------------------------------------------------

    [ContextMenu("Build Bridge")]
    public void Build()
    {
        // Runs before anything is cleared, so a failed check leaves an existing bridge untouched.
        if (anchorStart == null || anchorEnd == null)
        {
            Debug.LogWarning("[HangingBridgeBuilder] Assign both anchor transforms first.", this);
            return;
        }

        BridgeSpriteSet set = ActiveSet();
        // Index 0 goes through the same variant and fallback lookup used per plank, so a set with
        // no usable plank sprite stops the build here.
        if (set == null || GetPlankSprite(set, 0) == null)
        {
            Debug.LogWarning("[HangingBridgeBuilder] The active sprite set is missing a middlePlank or plank variant sprite.", this);
            return;
        }

        // Must run before CreateGeneratedRoot, because ClearBridge destroys the old
        // "GeneratedBridge" and sets _generatedRoot to null.
        ClearBridge();

        _generatedRoot = CreateGeneratedRoot();

        Vector3 startPos = anchorStart.position;
        Vector3 endPos   = anchorEnd.position;
        Vector3 direction = (endPos - startPos).normalized;
        // Left-hand perpendicular of the span in XY; direction (1, 0) gives normal (0, 1).
        Vector3 normal    = new Vector3(-direction.y, direction.x, 0f); // perpendicular in XY
        float totalLength = Vector3.Distance(startPos, endPos);
        float plankW      = Mathf.Max(0.001f, set.plankWidth);
        float angle       = Mathf.Atan2(direction.y, direction.x) * Mathf.Rad2Deg;
        Quaternion rot    = Quaternion.Euler(0f, 0f, angle);

        _planks.Clear();
        _visualSwaySegments.Clear();

        // --- Caps ---
        if (set.leftCap != null)
            Spawn("Cap_Left", startPos, rot, set.leftCap, isPlank: false);

        if (set.rightCap != null)
            Spawn("Cap_Right", endPos, rot, set.rightCap, isPlank: false);

        // --- Planks ---
        float usableLength = Mathf.Max(0f, totalLength - plankW * 2f);
        // Planks span the length minus one plank width at each end: 5 units with width 0.5 gives 4
        // usable units and 8 planks. A span shorter than two widths still gets one plank.
        int plankCount     = Mathf.Max(1, Mathf.RoundToInt(usableLength / plankW));

        for (int i = 0; i < plankCount; i++)
        {
            // t runs 0..1 from the first to the last plank center, so centers go from plankW to
            // totalLength - plankW; a lone plank uses 0.5 for the full sag.
            float t = plankCount > 1 ? (float)i / (plankCount - 1) : 0.5f;
            Vector3 pos = startPos + direction * (plankW + t * usableLength);
            pos = ApplyViewOffset(pos, normal, t);

            _planks.Add(Spawn($"Plank_{i:00}", pos, rot, GetPlankSprite(set, i), isPlank: true));

            if (postEveryPlanks > 0 && i % postEveryPlanks == 0)
                SpawnPostPair(set, pos, normal, rot, i);
        }

        BuildRope(set, startPos, endPos, normal, ropeHalfWidth, "Rope_Left", addToSway: true);
        BuildRope(set, startPos, endPos, normal, -ropeHalfWidth, "Rope_Right", addToSway: true);

        lastBuiltPlankCount = plankCount;

        // WireSway has to come before BuildTraversalCollider, which looks up the HangingBridgeSway
        // component for the height zone; without sway, that lookup finds none.
        if (addSway)
            WireSway();

        BuildTraversalCollider(startPos, endPos, totalLength, angle);
        BuildSideEdgeColliders(startPos, endPos, normal);
    }

    [ContextMenu("Clear Bridge")]
    public void ClearBridge()
    {
        // Destroy generated children of this GameObject (skip anchors)
        List<GameObject> toDestroy = new List<GameObject>();
        // Removing the generated root takes all its children with it, including the side edge
        // colliders.
        Transform generated = transform.Find("GeneratedBridge");
        if (generated != null)
            toDestroy.Add(generated.gameObject);

        // Also removes loose generated pieces sitting directly under this object, matched by the
        // name prefixes Build uses, while the anchors are always kept.
        foreach (Transform child in transform)
        {
            if (child == anchorStart || child == anchorEnd) continue;
            if (child.name.StartsWith("Cap_") || child.name.StartsWith("Plank_") ||
                child.name.StartsWith("Rope_") || child.name.StartsWith("Post_") ||
                child.name == "TraversalCollider")
            {
                toDestroy.Add(child.gameObject);
            }
        }

        foreach (GameObject go in toDestroy)
            DestroySafe(go);

        _planks.Clear();
        _visualSwaySegments.Clear();
        lastBuiltPlankCount = 0;
        _generatedRoot = null;

        HangingBridgeSway sway = GetComponent<HangingBridgeSway>();
        // Removed even when addSway is on, since WireSway adds a component back and refills it.
        if (sway != null) DestroyImmediate(sway);
    }

    // ---------------------------------------------------------------
    // Private helpers
    // ---------------------------------------------------------------

    private static void DestroySafe(Object target)
    {
        // Edit mode cannot defer a destroy, so DestroyImmediate is used there; in play mode the
        // object is removed at the end of the frame.
        if (Application.isPlaying)
            Destroy(target);
        else
            DestroyImmediate(target);
    }

    private Vector3 ApplyViewOffset(Vector3 pos, Vector3 normal, float t)
    {
        // sin(t·π) is 0 at both ends and 1 at the center, so anchors stay put and the middle moves
        // most.
        float sin = Mathf.Sin(t * Mathf.PI);
        switch (viewType)
        {
            // With catenarySag 0.3, the center point shifts 0.12 units against the normal.
            case BridgeViewType.Diagonal:
                pos += normal * (catenarySag * -0.4f * sin);
                break;
            // With catenarySag 0.3, the center drops 0.3 units in world Y; TopDown has no case and
            // stays straight.
            case BridgeViewType.SideView:
                pos.y -= catenarySag * sin;
                break;
        }
        return pos;
    }

    private Transform Spawn(string segName, Vector3 worldPos, Quaternion rot,
                             Sprite sprite, bool isPlank)
    {
        // A null sprite spawns nothing and returns null, so callers pass results through
        // null-tolerant helpers.
        if (sprite == null) return null;

        GameObject go = new GameObject(segName);
        // The world position is kept on parenting and then set explicitly, so the result does not
        // depend on the parent's transform.
        go.transform.SetParent(_generatedRoot != null ? _generatedRoot : transform, worldPositionStays: true);
        go.transform.position = worldPos;
        go.transform.rotation = rot;

        SpriteRenderer sr = go.AddComponent<SpriteRenderer>();
        sr.sprite           = sprite;
        sr.sortingLayerName = sortingLayerName;
        // Planks draw one above the base order; other pieces get their own offsets later through
        // SetSortingOffset.
        sr.sortingOrder     = sortingOrder + (isPlank ? 1 : 0);

        return go.transform;
    }

    private void SpawnPostPair(BridgeSpriteSet set, Vector3 plankPosition, Vector3 normal, Quaternion rot, int index)
    {
        if (set.postLeft != null)
        {
            // Posts are spawned at the plank's sagged position plus the rope offset, and sorted at
            // +3, above the planks and ropes.
            Transform left = Spawn($"Post_Left_{index:00}", plankPosition + normal * ropeHalfWidth, rot, set.postLeft, isPlank: false);
            SetSortingOffset(left, 3);
        }

        if (set.postRight != null)
        {
            // Rightward (-normal) in world space so the pair straddles the bridge and is visible in top-down and side views.
            Transform right = Spawn($"Post_Right_{index:00}", plankPosition - normal * ropeHalfWidth, rot, set.postRight, isPlank: false);
            SetSortingOffset(right, 3);
        }
    }

    private void BuildRope(BridgeSpriteSet set, Vector3 start, Vector3 end, Vector3 normal,
                           float sideOffset, string ropeName, bool addToSway)
    {
        if (set.ropeSegment == null)
            return;

        // The spacing is clamped to avoid dividing by zero; segments are counted over the straight
        // span, not the curve, so 5 units at 0.4 spacing gives 13.
        float spacing = Mathf.Max(0.01f, set.ropeSegmentSpacing);
        float length = Vector3.Distance(start, end);
        int segmentCount = Mathf.Max(1, Mathf.CeilToInt(length / spacing));
        Vector3 previous = GetRopePoint(start, end, normal, sideOffset, 0f);

        // Each segment sits at the midpoint of a chord between two curve samples and is rotated
        // along that chord, so segments follow the sag.
        for (int i = 1; i <= segmentCount; i++)
        {
            float t = (float)i / segmentCount;
            Vector3 current = GetRopePoint(start, end, normal, sideOffset, t);
            Vector3 mid = (previous + current) * 0.5f;
            Vector3 segmentDirection = current - previous;
            float segmentAngle = Mathf.Atan2(segmentDirection.y, segmentDirection.x) * Mathf.Rad2Deg;
            Transform segment = Spawn($"{ropeName}_{i:00}", mid, Quaternion.Euler(0f, 0f, segmentAngle), set.ropeSegment, isPlank: false);
            // The left rope (positive offset) sorts at +2, above the planks; the right rope stays
            // at the base order, under them.
            SetSortingOffset(segment, sideOffset >= 0f ? 2 : 0);

            if (addToSway)
                AddVisualSwaySegment(segment, t);

            previous = current;
        }

        // A capsule rope alone can look like a thin pill line.
        // Optional knots close each rope end and read as pegs at both anchors.
        if (set.ropeKnot != null)
        {
            // Knots sit at the exact curve ends with no rotation and sort at +4, above every other
            // piece.
            Transform startKnot = Spawn($"{ropeName}_Knot_Start", GetRopePoint(start, end, normal, sideOffset, 0f), Quaternion.identity, set.ropeKnot, isPlank: false);
            Transform endKnot = Spawn($"{ropeName}_Knot_End", GetRopePoint(start, end, normal, sideOffset, 1f), Quaternion.identity, set.ropeKnot, isPlank: false);
            SetSortingOffset(startKnot, 4);
            SetSortingOffset(endKnot, 4);

            if (addToSway)
            {
                AddVisualSwaySegment(startKnot, 0f);
                AddVisualSwaySegment(endKnot, 1f);
            }
        }
    }

    private void AddVisualSwaySegment(Transform target, float normalizedPosition)
    {
        if (target == null)
            return;

        // Position is clamped to 0..1 and both multipliers start at 1, so every rope piece sways
        // at full strength.
        _visualSwaySegments.Add(new HangingBridgeSway.SwaySegment
        {
            transform = target,
            normalizedPosition = Mathf.Clamp01(normalizedPosition),
            amplitudeMultiplier = 1f,
            rotationMultiplier = 1f
        });
    }

    private Vector3 GetRopePoint(Vector3 start, Vector3 end, Vector3 normal, float sideOffset, float t)
    {
        // Interpolates along the span, shifts sideways by the offset, then applies the same view
        // sag used for the planks.
        Vector3 basePoint = Vector3.Lerp(start, end, t) + normal * sideOffset;
        return ApplyViewOffset(basePoint, normal, t);
    }

    private void BuildTraversalCollider(Vector3 start, Vector3 end, float length, float angle)
    {
        if (!createTraversalCollider)
            return;

        GameObject go = new GameObject("TraversalCollider");
        go.transform.SetParent(_generatedRoot != null ? _generatedRoot : transform, worldPositionStays: true);
        // The box is centered on the span's midpoint and aligned with it; it is a straight box and
        // does not follow the sag.
        go.transform.position = Vector3.Lerp(start, end, 0.5f);
        go.transform.rotation = Quaternion.Euler(0f, 0f, angle);

        if (traversalColliderLayer >= 0 && traversalColliderLayer <= 31)
            go.layer = traversalColliderLayer;

        BoxCollider2D collider = go.AddComponent<BoxCollider2D>();
        collider.size = new Vector2(Mathf.Max(0.01f, length * Mathf.Max(0.01f, colliderSize.x)), Mathf.Max(0.01f, colliderSize.y));
        collider.isTrigger = colliderIsTrigger;

        if (addTraversalZone)
        {
            HeightLayerZone zone = go.AddComponent<HeightLayerZone>();
            // With no ground mask and the default layer index -1, the object is on layer 0, so the
            // resolved mask is 1; on layer 8 it would be 256.
            LayerMask resolvedGroundMask = bridgeGroundMask.value != 0 ? bridgeGroundMask : (LayerMask)(1 << go.layer);
            // The sway component passed here is whatever GetComponent finds right now, which is
            // why Build wires sway first.
            zone.Configure(
                resolvedGroundMask,
                bridgeObstaclesMask,
                ignoreWhileOnBridgeMask,
                heightZonePriority,
                overridePlayerSortingOnBridge,
                bridgePlayerSortingLayer,
                bridgePlayerSortingOrderOffset,
                GetComponent<HangingBridgeSway>());
        }
    }

    private void BuildSideEdgeColliders(Vector3 start, Vector3 end, Vector3 normal)
    {
        if (!createSideEdgeColliders)
            return;

        BuildSideEdgeCollider("SideEdgeCollider_Left", start, end, normal, ropeHalfWidth);
        BuildSideEdgeCollider("SideEdgeCollider_Right", start, end, normal, -ropeHalfWidth);
    }

    private void BuildSideEdgeCollider(string colliderName, Vector3 start, Vector3 end, Vector3 normal, float sideOffset)
    {
        GameObject go = new GameObject(colliderName);
        go.transform.SetParent(_generatedRoot != null ? _generatedRoot : transform, worldPositionStays: true);
        // The collider object is given the root's world position and no rotation, and its points
        // are converted back into its local space.
        go.transform.position = _generatedRoot != null ? _generatedRoot.position : transform.position;
        go.transform.rotation = Quaternion.identity;

        if (sideEdgeColliderLayer >= 0 && sideEdgeColliderLayer <= 31)
            go.layer = sideEdgeColliderLayer;

        EdgeCollider2D collider = go.AddComponent<EdgeCollider2D>();
        collider.edgeRadius = sideEdgeRadius;

        // Clamped to at least 2 segments; samples + 1 points are made, so 16 samples give 17
        // points from t = 0 to t = 1.
        int samples = Mathf.Max(2, sideEdgeSamples);
        Vector2[] points = new Vector2[samples + 1];
        for (int i = 0; i <= samples; i++)
        {
            float t = (float)i / samples;
            Vector3 worldPoint = GetRopePoint(start, end, normal, sideOffset, t);
            // InverseTransformPoint accounts for any rotation or scale inherited from the parent,
            // so the edge lands on the world-space rope curve.
            points[i] = go.transform.InverseTransformPoint(worldPoint);
        }

        collider.points = points;
    }

    private Transform CreateGeneratedRoot()
    {
        GameObject go = new GameObject("GeneratedBridge");
        // The identity local transform lets spawned children keep their world placement relative
        // to this object.
        go.transform.SetParent(transform, false);
        go.transform.localPosition = Vector3.zero;
        go.transform.localRotation = Quaternion.identity;
        go.transform.localScale = Vector3.one;
        return go.transform;
    }

    private Sprite GetPlankSprite(BridgeSpriteSet set, int index)
    {
        if (set.plankVariants != null && set.plankVariants.Count > 0)
        {
            // Cycles through the variants starting at index modulo the count and skips null
            // entries; with [A, null, C], index 1 returns C.
            for (int offset = 0; offset < set.plankVariants.Count; offset++)
            {
                Sprite sprite = set.plankVariants[(index + offset) % set.plankVariants.Count];
                if (sprite != null)
                    return sprite;
            }
        }

        // Used when the variant list is empty or holds only nulls.
        return set.middlePlank;
    }

    private void SetSortingOffset(Transform target, int offset)
    {
        if (target == null)
            return;

        // Overrides the order Spawn set, relative to the base sortingOrder rather than adding to
        // it.
        SpriteRenderer sr = target.GetComponent<SpriteRenderer>();
        if (sr != null)
            sr.sortingOrder = sortingOrder + offset;
    }

    private void WireSway()
    {
        HangingBridgeSway sway = gameObject.GetComponent<HangingBridgeSway>();
        // An existing component is reused and its fields are overwritten.
        if (sway == null)
            sway = gameObject.AddComponent<HangingBridgeSway>();

        // Copies are handed over, so later clearing of the builder's lists does not empty the
        // arrays the sway component holds.
        sway.segments         = _planks.ToArray();
        sway.visualSegments   = _visualSwaySegments.ToArray();
        sway.idleAmplitude    = idleAmplitude;
        sway.playerAmplitude  = playerAmplitude;
        sway.idleFrequency    = idleFrequency;
        sway.playerFrequency  = playerFrequency;
        sway.waveCycles       = waveCycles;
        sway.wholeBridgeRock  = wholeBridgeRock;
        sway.idleRockAmplitude   = idleRockAmplitude;
        sway.playerRockAmplitude = playerRockAmplitude;
        sway.idleRockFrequency   = idleRockFrequency;
        sway.playerRockFrequency = playerRockFrequency;
        sway.rockRotationDegrees = rockRotationDegrees;
        // Called last so the rest state is recorded with the segments and settings assigned above.
        sway.RefreshRestState();
    }

    private BridgeSpriteSet ActiveSet()
    {
        switch (viewType)
        {
            case BridgeViewType.TopDown:    return topDownSprites;
            case BridgeViewType.Diagonal:   return diagonalSprites;
            case BridgeViewType.SideView:   return sideViewSprites;
            // Any value outside the three known views falls back to the top-down set.
            default:                        return topDownSprites;
        }
    }

    // ---------------------------------------------------------------
    // Gizmos
    // ---------------------------------------------------------------

    private void OnDrawGizmosSelected()
    {
        if (!showPreview || anchorStart == null || anchorEnd == null)
            return;

        BridgeSpriteSet set = ActiveSet();
        if (set == null)
            return;

        Vector3 startPos = anchorStart.position;
        Vector3 endPos = anchorEnd.position;
        Vector3 delta = endPos - startPos;
        float totalLength = delta.magnitude;

        // Guards the division below; coincident anchors would give a zero-length direction.
        if (totalLength < 0.001f)
            return;

        Vector3 direction = delta / totalLength;
        Vector3 normal = new Vector3(-direction.y, direction.x, 0f);
        float plankW = Mathf.Max(0.001f, set.plankWidth);
        float angle = Mathf.Atan2(direction.y, direction.x) * Mathf.Rad2Deg;
        Quaternion rot = Quaternion.Euler(0f, 0f, angle);
        float usableLength = Mathf.Max(0f, totalLength - plankW * 2f);
        // Same plank layout as Build, so the preview boxes line up with the planks that will be
        // spawned.
        int plankCount = Mathf.Max(1, Mathf.RoundToInt(usableLength / plankW));

        Gizmos.color = previewDeckColor;
        Gizmos.DrawLine(startPos, endPos);
        DrawPreviewAnchor(startPos, 0.12f);
        DrawPreviewAnchor(endPos, 0.12f);

        for (int i = 0; i < plankCount; i++)
        {
            float t = plankCount > 1 ? (float)i / (plankCount - 1) : 0.5f;
            Vector3 pos = startPos + direction * (plankW + t * usableLength);
            pos = ApplyViewOffset(pos, normal, t);
            // The box is one plank wide and spans both ropes, with a minimum depth of 0.05 so it
            // stays visible when ropeHalfWidth is 0.
            DrawPreviewBox(pos, rot, new Vector3(plankW, Mathf.Max(0.05f, ropeHalfWidth * 2f), 0.01f), previewDeckColor);

            if (postEveryPlanks > 0 && i % postEveryPlanks == 0)
            {
                DrawPreviewAnchor(pos + normal * ropeHalfWidth, 0.08f);
                DrawPreviewAnchor(pos - normal * ropeHalfWidth, 0.08f);
            }
        }

        DrawPreviewRope(startPos, endPos, normal, ropeHalfWidth);
        DrawPreviewRope(startPos, endPos, normal, -ropeHalfWidth);

        if (createTraversalCollider)
        {
            // Same size formula as BuildTraversalCollider, drawn at the span midpoint.
            DrawPreviewBox(Vector3.Lerp(startPos, endPos, 0.5f), rot, new Vector3(Mathf.Max(0.01f, totalLength * Mathf.Max(0.01f, colliderSize.x)), Mathf.Max(0.01f, colliderSize.y), 0.01f), previewColliderColor);
        }

        if (createSideEdgeColliders)
        {
            DrawPreviewSideEdge(startPos, endPos, normal, ropeHalfWidth);
            DrawPreviewSideEdge(startPos, endPos, normal, -ropeHalfWidth);
        }
    }

    private void DrawPreviewRope(Vector3 start, Vector3 end, Vector3 normal, float sideOffset)
    {
        Gizmos.color = previewRopeColor;
        // At least two line segments are drawn along the rope curve.
        int samples = Mathf.Max(2, previewRopeSamples);
        Vector3 previous = GetRopePoint(start, end, normal, sideOffset, 0f);

        for (int i = 1; i <= samples; i++)
        {
            float t = (float)i / samples;
            Vector3 current = GetRopePoint(start, end, normal, sideOffset, t);
            Gizmos.DrawLine(previous, current);
            previous = current;
        }
    }

    private static void DrawPreviewAnchor(Vector3 position, float size)
    {
        Gizmos.DrawWireSphere(position, size);
    }

    private void DrawPreviewSideEdge(Vector3 start, Vector3 end, Vector3 normal, float sideOffset)
    {
        Gizmos.color = previewColliderColor;
        // Uses the same sample count as BuildSideEdgeCollider, so the preview shows the real
        // collider vertices.
        int samples = Mathf.Max(2, sideEdgeSamples);
        Vector3 previous = GetRopePoint(start, end, normal, sideOffset, 0f);

        for (int i = 1; i <= samples; i++)
        {
            float t = (float)i / samples;
            Vector3 current = GetRopePoint(start, end, normal, sideOffset, t);
            Gizmos.DrawLine(previous, current);
            // A radius of at least 0.03 keeps each vertex marker visible when sideEdgeRadius is 0.
            Gizmos.DrawWireSphere(current, Mathf.Max(0.03f, sideEdgeRadius));
            previous = current;
        }
    }

    private static void DrawPreviewBox(Vector3 position, Quaternion rotation, Vector3 size, Color color)
    {
        // The previous gizmo matrix is restored after drawing, so later gizmo calls are not
        // rotated by this box.
        Matrix4x4 previous = Gizmos.matrix;
        Gizmos.color = color;
        Gizmos.matrix = Matrix4x4.TRS(position, rotation, Vector3.one);
        Gizmos.DrawWireCube(Vector3.zero, size);
        Gizmos.matrix = previous;
    }
}
