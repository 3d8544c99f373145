/*
 * Serializable record that pairs a facing direction with a transform and a particle angle and
 * position.
 */
using MoreMountains.TopDownEngine;
using UnityEngine;
[System.Serializable]
public class WeaponPositionerData
{
    public Transform position;
    public float particleAngle;
    public Vector3 particlePosition;
    public Character.FacingDirections direction;
}
