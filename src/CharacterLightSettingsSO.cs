/*
 * A data-only ScriptableObject that holds min/max light value and inner-radius ranges, timing and
 * multiplier values, a fuel limit and two referenced inventory items.
 */
using UnityEngine;
using MoreMountains.InventoryEngine;

[CreateAssetMenu(fileName = "LightSettings", menuName = "ScriptableObjects/Abilities/Light")]
public class CharacterLightSettingsSO : ScriptableObject
{
    public float minLightValue;
    public float maxLightValue;

    public float minInnerRadius;
    public float maxInnerRadius;

    public float timeTurnOffLight;
    public float timeEquipingLight;
    public float dropValueMultiplier;
    public float addValueMultiplier;
    public float limitToRechargeFuel;

    public InventoryItem oilFuelItem;
    public InventoryItem lightItem;
}
