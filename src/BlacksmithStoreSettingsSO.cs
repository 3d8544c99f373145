/*
 * Holds the three messages the shop view shows: initial, after forging, and when coins are short.
 */
using MoreMountains.InventoryEngine;
using UnityEngine;

[CreateAssetMenu(fileName = "BlacksmithSettingsUI", menuName = "ScriptableObjects/Crafting/UISettings")]
public class BlacksmithStoreSettingsSO : ScriptableObject
{
    public string initialMessage;
    public string forgedItemMessage;
    public string notEnoughMoneyMessage;
}
