/*
 * Slows the character and turns sideways input into vertical drift while it stands on a stairs
 * collider. Each authorized ability update, skipped under controlled movement, tests the
 * character's position against StairsSurfaceLayerMask. On entry, the speed multiplier and the
 * MovingOnSurface state are applied once. Every update on stairs adds the vertical movement, and
 * leaving undoes the multiplier through OutOfStairs. _isOnStairs limits entry and exit work to one
 * run per transition.
 */
using MoreMountains.Feedbacks;
using MoreMountains.Tools;
using MoreMountains.TopDownEngine;
using UnityEngine;
using _16BitRemnants.Scripts.SlidingSurface;

public class CharacterOnStairsMovement : CharacterAbility
{
    /// the layer mask to consider as stairs surface
    [Tooltip("the layer mask to consider as stairs surface")]
    public LayerMask StairsSurfaceLayerMask = LayerManager.GroundLayerMask;
    /// the feedback to play when is on staris
    [Tooltip("the feedback to play when is on staris")]
    public MMFeedbacks OnStairsFeedbacks;
    /// whether or not the character is in a sliding surface
    [MMReadOnly]
    [Tooltip("whether or not the character is in a sliding surface")]
    public bool OnStairsSurface;

    /// settings for on stairs behaviour
    [Tooltip("settings for on stairs behaviour")]
    public StairsSurfaceSettingsSO onStairsSurfaceSettings;
    
    protected Collider2D _stairsSurfaceTest;
    protected Vector2 _characterDirection;
    protected float _speedMovement;
    
    protected bool _isOnStairs;
    
    [Header("Debug")]
    [SerializeField]
    protected SpecialSurfaces slideState;

    protected override void Initialization()
    {
        base.Initialization();
        _speedMovement = onStairsSurfaceSettings.speed;
        UpdateSurfaceState(SpecialSurfaces.OutOfSurface);
        
        _isOnStairs = false;
    }    
    
    public override void ProcessAbility()
    {
        base.ProcessAbility();

        if (!AbilityAuthorized)
        {
            return;
        }

        if (_character.ConditionState.CurrentState == CharacterStates.CharacterConditions.ControlledMovement)
        {
            return;
        }
        
        CheckForStairsSurface();
    }

    protected virtual void CheckForStairsSurface()
    {
        // Only the single point at the transform's position is tested, so stairs count only once
        // the pivot is over a stairs collider.
        _stairsSurfaceTest = Physics2D.OverlapPoint(transform.position, StairsSurfaceLayerMask);
        OnStairsSurface = (_stairsSurfaceTest != null);

        if (OnStairsSurface)
        {
            
            if (!_isOnStairs)
            {
                _isOnStairs = true;
                // The multiplier is the reciprocal of the configured speed. A speed of 2 gives
                // 0.5, which halves movement speed while on stairs.
                _characterMovement.SetContextSpeedMultiplier(1f / _speedMovement);
                UpdateSurfaceState(SpecialSurfaces.MovingOnSurface);
            }
            
            UpdateVerticalPosition();
        }
        else
        {
            if (_isOnStairs)
            {
                OutOfStairs();
            }
        }   
    }
    
    protected void UpdateSurfaceState(SpecialSurfaces state)
    {
        slideState = state;
    }
    
    protected virtual void UpdateVerticalPosition()
    {
        // Uses the horizontal input axis. With an offset of 0.5, moving right gives vertical
        // movement 0.5 and moving left gives -0.5, so walking sideways also climbs or descends.
        float verticalValue = _inputManager.PrimaryMovement.x * onStairsSurfaceSettings.verticalOffset;
        _characterMovement.SetVerticalMovement(verticalValue);
    }

    protected virtual void OutOfStairs()
    {
        if (_isOnStairs)
        {
            _isOnStairs = false;
            _characterMovement.ResetContextSpeedMultiplier();
            // Exit also resets the context multiplier and re-permits the movement ability, besides
            // clearing the state.
            _characterMovement.PermitAbility(true);
            UpdateSurfaceState(SpecialSurfaces.OutOfSurface);
        }
    }
}
