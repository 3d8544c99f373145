/*
 * A shoe item that, when used, applies its running settings to a player: it sets the run ability's
 * speed and permission and, when present, the run animation speed. Use finds the player from the
 * target inventory's owner, falling back to a lookup by player ID, and records that player as the
 * inventory's owner. ApplyTo can also be called directly with any player object.
 */
using MoreMountains.InventoryEngine;
using MoreMountains.TopDownEngine;
using MoreMountains.Tools;
using UnityEngine;

[CreateAssetMenu(fileName = "ShoeInventory", menuName = "MoreMountains/InventoryEngine/Shoes", order = 6)]
public class ShoeInventory : InventoryItem
{
    [Header("Running")]
    [Min(1)]
    public int shoeLevel = 1;

    [Min(0)]
    public float runSpeed = 10f;

    [Min(0)]
    public float runAnimationSpeedMultiplier = 1f;

    public override bool Use(string playerID)
    {
        base.Use(playerID);

        Inventory inventory = TargetInventory(playerID);

        if (inventory == null)
        {
            return false;
        }

        GameObject player = inventory.Owner != null ? inventory.Owner : ResolvePlayer(playerID);

        if (player != null)
        {
            inventory.SetOwner(player);
        }

        return ApplyTo(player);
    }

    public bool ApplyTo(GameObject player)
    {
        if (player == null)
        {
            return false;
        }

        CharacterRun characterRun = player.GetComponent<CharacterRun>();

        // Falls back to the Character's ability lookup when CharacterRun is not on the player
        // object itself.
        if (characterRun == null)
        {
            Character character = player.GetComponent<Character>();
            characterRun = character != null ? character.FindAbility<CharacterRun>() : null;
        }

        if (characterRun == null)
        {
            return false;
        }

        characterRun.RunSpeed = runSpeed;
        characterRun.AbilityPermitted = shoeLevel > 0;

        PlayerRunAnimationSpeedController animationSpeedController = player.GetComponent<PlayerRunAnimationSpeedController>();

        if (animationSpeedController != null)
        {
            animationSpeedController.SetRunAnimationSpeed(runAnimationSpeedMultiplier);
        }

        return true;
    }

    private GameObject ResolvePlayer(string playerID)
    {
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

        // With no ID match, the first player is used, or null when the list is empty.
        return LevelManager.Instance.Players.Count > 0 && LevelManager.Instance.Players[0] != null
            ? LevelManager.Instance.Players[0].gameObject
            : null;
    }
}
