/*
 * Turns a cone-of-vision transform to the angle set for the character's facing direction on every
 * ability update. The per-direction angles come from an inspector list that is indexed by
 * direction once, at initialization.
 */
using System.Collections.Generic;
using MoreMountains.TopDownEngine;
using UnityEngine;

public class CharacterLightOrientation : CharacterOrientation2D
{
    [Header("Light")] [SerializeField] protected Transform coneOfVision;
    
    [Header("Settings")][SerializeField] private List<LightPositionerData> lightPositions;
    /// <summary>
    /// Built from lightPositions only while it is still null, so running Initialization again keeps
    /// the first map. A direction listed twice makes Dictionary.Add throw.
    /// </summary>
    private Dictionary<Character.FacingDirections, LightPositionerData> _lightPositionMap;
    protected override void Initialization()
    {
        base.Initialization();
        if (_lightPositionMap == null)
        {
            _lightPositionMap = new Dictionary<Character.FacingDirections, LightPositionerData>();
            foreach (var light in lightPositions)
            {
                _lightPositionMap.Add(light.direction, light);
            }
        }
    }
    
    public override void ProcessAbility()
    {
        base.ProcessAbility();
        SetLightOrientation();
    }
    
    protected virtual void SetLightOrientation()
    {
        // A facing direction with no entry, or a missing cone, leaves the cone at its last
        // rotation.
        if (_lightPositionMap.ContainsKey(CurrentFacingDirection) && coneOfVision != null)
        {
            coneOfVision.eulerAngles = _lightPositionMap[CurrentFacingDirection].angle;
        }
    }
}
