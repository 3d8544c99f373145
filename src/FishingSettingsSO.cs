/*
 * Holds the character layer mask given to every fishing point's button activator.
 */
using UnityEngine;

[CreateAssetMenu(fileName = "FishingSettings", menuName = "ScriptableObjects/Fishing/GeneralSettings")]
public class FishingSettingsSO : ScriptableObject
{
    public LayerMask characterLayerMask;
}
