/*
 * Holds a weapon's original TimeBetweenUses, so attack-speed multipliers don't compound.
 */
using UnityEngine;

public class WeaponAttackSpeedRuntimeStats : MonoBehaviour
{
    public float BaseTimeBetweenUses;
}
