/*
 * Health that subtracts a flat Armor value from each hit before the base damage handling.
 */
using System.Collections.Generic;
using MoreMountains.TopDownEngine;
using UnityEngine;

public class CharacterHealth : Health
{
    public float Armor { get; private set; }
    protected override void Start()
    {
        base.Start();
    }

    protected override void Awake()
    {
        base.Awake();
    }

    public override void Damage(float damage, GameObject instigator, float flickerDuration,
        float invincibilityDuration, Vector3 damageDirection, List<TypedDamage> typedDamages = null)
    {
        // For example, damage 10 with armor 3 deals 7; with armor 12 the hit passes on as 0 rather
        // than negative. Negative armor adds damage.
        damage -= Armor;
        if (damage <= 0f)
        {
            damage = 0f;
        }

        base.Damage(damage, instigator, flickerDuration, invincibilityDuration, damageDirection, typedDamages);
    }

    public void ChangeArmorValue(float newArmor)
    {
        // The only way Armor changes.
        Armor = newArmor;
    }
}
