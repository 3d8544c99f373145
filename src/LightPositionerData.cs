/*
 * Serializable pair of an angle vector and a character facing direction.
 */
using System;
using MoreMountains.TopDownEngine;
using UnityEngine;

[Serializable]
public class LightPositionerData
{
    public Vector3 angle;
    public Character.FacingDirections direction;
}
