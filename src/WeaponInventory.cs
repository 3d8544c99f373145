/*
 * A weapon item that pushes its stats onto the character whenever it is used or equipped. Strength
 * goes to the CharacterBattle damage setting, and the attack speed multiplier rescales the current
 * weapon's time between uses. The owner is taken from the target inventory first, then the
 * equipment inventory, then the player matching the ID, and finally the first player. Original use
 * intervals are stored per weapon, so repeated applications start from the same base.
 */
using UnityEngine;
using UnityEngine.Serialization;
using MoreMountains.TopDownEngine;
using MoreMountains.InventoryEngine;
using GallaTix.FuryCash.Gameplay;

public class WeaponInventory : InventoryWeapon
{
    [Header("Weapon Stats")]
    [FormerlySerializedAs("weaponDamage")]
    public float strength;

    [Min(0.01f)]
    public float attackSpeedMultiplier = 1f;

    [System.Obsolete("Use strength instead.")]
    public float weaponDamage
    {
        get => strength;
        set => strength = value;
    }

    public override bool Use(string playerID)
    {
        base.Use(playerID);

        return ApplyWeaponStats(playerID);
    }

    public override bool Equip(string playerID)
    {
        bool result = base.Equip(playerID);
        // Computed separately so stats are applied even when base.Equip fails; both must succeed
        // for a true result.
        bool stats = ApplyWeaponStats(playerID);

        return result && stats;
    }

    private bool ApplyWeaponStats(string playerID)
    {
        GameObject owner = ResolveOwner(playerID);

        if (owner == null)
        {
            return false;
        }

        CharacterBattle characterBattle;

        if (!owner.TryGetComponent(out characterBattle))
        {
            return false;
        }

        characterBattle.ChangeDamageDoneByWeapon(strength);
        ApplyAttackSpeed(owner);

        return true;
    }

    private GameObject ResolveOwner(string playerID)
    {
        Inventory inventory = TargetInventory(playerID);

        if (inventory != null && inventory.Owner != null)
        {
            return inventory.Owner;
        }

        Inventory equipmentInventory = TargetEquipmentInventory(playerID);

        if (equipmentInventory != null && equipmentInventory.Owner != null)
        {
            return equipmentInventory.Owner;
        }

        if (LevelManager.Instance == null || LevelManager.Instance.Players == null)
        {
            return null;
        }

        for (int i = 0; i < LevelManager.Instance.Players.Count; i++)
        {
            Character character = LevelManager.Instance.Players[i];

            if (character != null && character.PlayerID == playerID)
            {
                return character.gameObject;
            }
        }

        return LevelManager.Instance.Players.Count > 0 && LevelManager.Instance.Players[0] != null
            ? LevelManager.Instance.Players[0].gameObject
            : null;
    }

    private void ApplyAttackSpeed(GameObject owner)
    {
        // Zero or negative multipliers are skipped, which avoids a division by zero below; Min
        // only limits inspector input.
        if (owner == null || attackSpeedMultiplier <= 0f)
        {
            return;
        }

        CharacterHandleWeapon characterHandleWeapon = owner.GetComponent<CharacterHandleWeapon>();

        if (characterHandleWeapon == null)
        {
            Character character = owner.GetComponent<Character>();
            characterHandleWeapon = character != null ? character.FindAbility<CharacterHandleWeapon>() : null;
        }

        Weapon currentWeapon = characterHandleWeapon != null ? characterHandleWeapon.CurrentWeapon : null;

        if (currentWeapon == null)
        {
            return;
        }

        // Includes inactive children, so every weapon component under the current weapon is
        // rescaled.
        Weapon[] weaponComponents = currentWeapon.GetComponentsInChildren<Weapon>(true);

        for (int i = 0; i < weaponComponents.Length; i++)
        {
            if (weaponComponents[i] == null)
            {
                continue;
            }

            WeaponAttackSpeedRuntimeStats runtimeStats = weaponComponents[i].GetComponent<WeaponAttackSpeedRuntimeStats>();

            if (runtimeStats == null)
            {
                // The base interval is recorded only once, the first time, before any rescaling.
                runtimeStats = weaponComponents[i].gameObject.AddComponent<WeaponAttackSpeedRuntimeStats>();
                runtimeStats.BaseTimeBetweenUses = weaponComponents[i].TimeBetweenUses;
            }

            // Example: a base of 0.5 s with multiplier 2 gives 0.25 s; a later multiplier of 1
            // restores 0.5 s, not 0.25 s.
            weaponComponents[i].TimeBetweenUses = runtimeStats.BaseTimeBetweenUses / attackSpeedMultiplier;
        }
    } }
