using MoreMountains.InventoryEngine;
using MoreMountains.TopDownEngine;
using MoreMountains.Tools;
using UnityEngine;
using UnityEngine.Rendering;
using UnityEngine.Rendering.Universal;

/// <summary>
/// Item that turns the first player's lighting ability on when equipped and off when unequipped.
/// </summary>
public class LightingItem : InventoryItem
{
    /// <summary>
    /// Called when the user has selected this inventory item in the inventory, and clicks on it once.
    /// Equips the light on the first player's lighting ability.
    /// </summary>
    public override bool Equip(string playerID)
    {
        EquipLighting(playerID);
        
        return true;
    }

    /// <summary>
    /// Called when the player unequips this item in the inventory screen
    /// </summary>
    public override bool UnEquip(string playerID)
    {
        UnEquipLighting(playerID);

        return true;
    }

    /// <summary>
    /// The owner check uses the given playerID, yet the light is always taken from the first
    /// player.
    /// </summary>
    protected virtual void EquipLighting (string playerID)
    {
        if (TargetInventory(playerID).Owner == null)
            return;

        
        Character _character;
        CharacterLighting _characterLighting;

        // Throws if the level has no players, since the list is indexed before any check.
        _character = LevelManager.Instance.Players[0];

        if (_character == null)
        {
            return;
        }


        // Characters without a CharacterLighting ability are silently skipped.
        _characterLighting = _character.FindAbility<CharacterLighting>();

        if (_characterLighting != null)
        {
            _characterLighting.EquipLight();
        }
    }

    /// <summary>
    /// Mirrors EquipLighting, with the same first-player and owner rules.
    /// </summary>
    protected virtual void UnEquipLighting(string playerID)
    {
        if (TargetInventory(playerID).Owner == null)
            return;


        Character _character;
        CharacterLighting _characterLighting;

        _character = LevelManager.Instance.Players[0];

        if (_character == null)
        {
            return;
        }


        _characterLighting = _character.FindAbility<CharacterLighting>();

        if (_characterLighting != null)
        {
            _characterLighting.UnequipLight();
        }
    }

}
