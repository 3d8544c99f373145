/*
 * Marks one room of the minimap: a 2D collider area whose inside elements are hidden at play start
 * and shown when a character enters. SetMinimapRoomID stores the stage's MinimapStageData and sets
 * which layers the MMTriggerAndCollision on this object reacts to. The enter and exit methods
 * raise events that carry this stage. Because the component also runs in edit mode, Awake only
 * caches the collider there, so the selection gizmo can draw its bounds.
 */
using System;
using System.Collections.Generic;
using MoreMountains.Tools;
using UnityEngine;

[ExecuteAlways]
public class MinimapStage : MonoBehaviour
{
    public Action<MinimapStage> CharacterEnteredStage;
    public Action<MinimapStage> CharacterExitedStage;

    [Header("Settings")]
    [SerializeField]
    private Color gizmosColor;
    [Header("MinimapInsides")]
    [SerializeField]
    private Transform[] roomItems;

    private List<IMinimapInsides> _roomInsides;
    private Collider2D _stageCollider;
    private MMTriggerAndCollision _triggerDetector;
    private MinimapStageData _minimapStageData;

    public MinimapStageData MinimapStageData => _minimapStageData;

    private void Awake()
    {
        _stageCollider = GetComponent<Collider2D>();

        if (!Application.isPlaying)
            return;

       SetActiveRoomInsides(false);
    }

    public void SetMinimapRoomID(MinimapStageData stageData)
    {
        // Unity's overloaded equality makes this true for a destroyed stage, so late calls are
        // ignored.
        if (this == null)
            return;

        _minimapStageData = stageData;

        if (_triggerDetector == null)
        {
            _triggerDetector = GetComponent<MMTriggerAndCollision>();
        }

        if (_triggerDetector == null)
        {
            Debug.LogWarning("MinimapStage on " + name + " requires an MMTriggerAndCollision component to update minimap room masks.", this);
            return;
        }

        // The same mask is written to all four trigger and collision masks.
        _triggerDetector.Trigger2DLayerMask = stageData.characterLayerMask;
        _triggerDetector.Collision2DLayerMask = stageData.characterLayerMask;
        _triggerDetector.TriggerLayerMask = stageData.characterLayerMask;
        _triggerDetector.CollisionLayerMask = stageData.characterLayerMask;
    }

    private void SetActiveRoomInsides(bool isActive)
    {
        // Inside elements are gathered on first use; empty slots and objects without an
        // IMinimapInsides are skipped.
        if (_roomInsides == null)
        {
            _roomInsides = new List<IMinimapInsides>();

            for (int i = 0; i < roomItems.Length; i++)
            {
                if (roomItems[i] != null && roomItems[i].TryGetComponent<IMinimapInsides>(out IMinimapInsides minimapInside))
                {
                    _roomInsides.Add(minimapInside);
                }
            }
        }

        foreach (IMinimapInsides minimapInside in _roomInsides)
        {
            minimapInside.SetActiveInside(isActive);
        }
    }

    public void CharacterEnteredStageMethod()
    {
        SetActiveRoomInsides(true);
        CharacterEnteredStage?.Invoke(this);
    }

    public void CharacterExitedStageMethod()
    {
        // Exiting leaves the insides shown; only the event is raised.
        CharacterExitedStage?.Invoke(this);
    }

    void OnDrawGizmosSelected()
    {
        Gizmos.color = gizmosColor;
        
        Vector3 boundsGizmo = Vector3.one;
        // Without an enabled collider nothing is drawn.
        if (_stageCollider != null && _stageCollider.enabled)
        {
            boundsGizmo.x = _stageCollider.bounds.size.x;
            boundsGizmo.y = _stageCollider.bounds.size.y;
            boundsGizmo.z = 1;
            Gizmos.DrawCube(_stageCollider.bounds.center, boundsGizmo);
        }
    }
}

/// <summary>
/// Identifier and character mask handed to a stage through SetMinimapRoomID.
/// </summary>
[System.Serializable]
public class MinimapStageData
{
    public int stageID;
    public LayerMask characterLayerMask;

    public MinimapStageData(int stageID, LayerMask characterLayerMask)
    {
        this.stageID = stageID;
        this.characterLayerMask = characterLayerMask;
    }
}

/// <summary>
/// Pairs a stage with a separate location transform.
/// </summary>
[System.Serializable]
public class MinimapStageLocation
{
    public MinimapStage minimapStage;
    public Transform minimapLocation;
}
