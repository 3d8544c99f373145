/*
 * Debug component for the first player in LevelManager.Players: it raises coin and orc coin
 * balances to configured floors, grants one of each listed key item and starting weapon when
 * missing, and refills health. ApplyGodModeState runs those four steps in that order. Each step
 * reads the player through LevelManager.Instance on its own and returns quietly when the level,
 * player or inventory is absent. Awake disables the component and clears the static
 * IsGodModeActive flag, and SetGodMode sets that flag to false for any argument.
 */
using UnityEngine;
using MoreMountains.InventoryEngine;
using MoreMountains.Tools;
using MoreMountains.TopDownEngine;
using GallaTix.FuryCash.Handlers;

//To only enable for debugging
[DisallowMultipleComponent]
public class DebugGodModeController : MonoBehaviour
{
    [Header("Activation")]
    [SerializeField] private bool enableOnStart = false;
    [SerializeField] private KeyCode toggleKey = KeyCode.F10;

    [Header("Money")]
    [SerializeField] private int minimumCoins = 999999;
    [SerializeField] private int minimumOrcCoins = 999999;

    [Header("Progression Items")]
    [SerializeField] private InventoryItem[] keyItems;

    [Header("Starting Weapons")]
    [SerializeField] private InventoryItem[] startingWeapons;

    /// <summary>
    /// Static, so the value is shared by every instance and can be read without a reference.
    /// </summary>
    public static bool IsGodModeActive { get; private set; }

    private bool _pendingInitialActivation;

    private void Awake()
    {
        enabled = false;
        IsGodModeActive = false;
    }

    private void Start()
    {
    }
    
    private void Update()
    {
        
    }

    public void SetGodMode(bool isActive)
    {
        IsGodModeActive = false;
    }

    /// <summary>
    /// Requires LevelManager to have a first player with a PlayerID. It is then ready if
    /// MoneyHandler exists; without MoneyHandler it is ready only when no key items are configured.
    /// </summary>
    private bool IsRuntimeReady()
    {
        if (LevelManager.Instance == null || LevelManager.Instance.Players == null || LevelManager.Instance.Players.Count == 0)
        {
            return false;
        }

        Character playerCharacter = LevelManager.Instance.Players[0];
        if (playerCharacter == null || string.IsNullOrEmpty(playerCharacter.PlayerID))
        {
            return false;
        }

        if (MoneyHandler.instance != null)
        {
            return true;
        }

        return keyItems == null || keyItems.Length == 0;
    }

    private void ApplyGodModeState()
    {
        EnsureMoney();
        EnsureKeyItems();
        EnsureStartingWeapons();
        RestoreHealth();
    }

    /// <summary>
    /// Adds the difference up to each floor. For example, 1,000 coins with minimumCoins 999,999
    /// calls AddMoney(998,999), while 1,200,000 coins adds nothing. Without MoneyHandler both
    /// balances are skipped.
    /// </summary>
    private void EnsureMoney()
    {
        if (MoneyHandler.instance == null)
        {
            return;
        }

        int currentCoins = MoneyHandler.instance.CoinsQuantity;
        if (currentCoins < minimumCoins)
        {
            MoneyHandler.instance.AddMoney(minimumCoins - currentCoins);
        }

        int currentOrcCoins = MoneyHandler.instance.OrcCoinsQuantity;
        if (currentOrcCoins < minimumOrcCoins)
        {
            MoneyHandler.instance.AddOrcMoney(minimumOrcCoins - currentOrcCoins);
        }
    }

    /// <summary>
    /// Skips items that have no target inventory name or whose inventory is not found for the
    /// player. Adding only when the quantity is zero or less means repeated calls do not stack
    /// copies.
    /// </summary>
    private void EnsureKeyItems()
    {
        string playerID = GetPlayerID();
        if (string.IsNullOrEmpty(playerID) || keyItems == null)
        {
            return;
        }

        for (int i = 0; i < keyItems.Length; i++)
        {
            InventoryItem keyItem = keyItems[i];
            if (keyItem == null || string.IsNullOrEmpty(keyItem.TargetInventoryName))
            {
                continue;
            }

            Inventory inventory = Inventory.FindInventory(keyItem.TargetInventoryName, playerID);
            if (inventory == null)
            {
                continue;
            }

            if (inventory.GetQuantity(keyItem.ItemID) <= 0)
            {
                inventory.AddItem(keyItem, 1);
            }
        }
    }

    /// <summary>
    /// Follows the same rules as EnsureKeyItems, applied to startingWeapons.
    /// </summary>
    private void EnsureStartingWeapons()
    {
        string playerID = GetPlayerID();
        if (string.IsNullOrEmpty(playerID) || startingWeapons == null)
        {
            return;
        }

        for (int i = 0; i < startingWeapons.Length; i++)
        {
            InventoryItem weapon = startingWeapons[i];
            if (weapon == null || string.IsNullOrEmpty(weapon.TargetInventoryName))
            {
                continue;
            }

            Inventory inventory = Inventory.FindInventory(weapon.TargetInventoryName, playerID);
            if (inventory == null)
            {
                continue;
            }

            if (inventory.GetQuantity(weapon.ItemID) <= 0)
            {
                inventory.AddItem(weapon, 1);
            }
        }
    }

    private void RestoreHealth()
    {
        CharacterHealth playerHealth = GetPlayerHealth();
        if (playerHealth == null)
        {
            return;
        }

        // Only raises health; current health above the maximum is left unchanged.
        if (playerHealth.CurrentHealth < playerHealth.MaximumHealth)
        {
            playerHealth.CurrentHealth = playerHealth.MaximumHealth;
        }
    }

    private string GetPlayerID()
    {
        if (LevelManager.Instance == null || LevelManager.Instance.Players == null || LevelManager.Instance.Players.Count == 0)
        {
            return null;
        }

        // Uses only the first player; any other players in the list are ignored.
        return LevelManager.Instance.Players[0].PlayerID;
    }

    private CharacterHealth GetPlayerHealth()
    {
        if (LevelManager.Instance == null || LevelManager.Instance.Players == null || LevelManager.Instance.Players.Count == 0)
        {
            return null;
        }

        return LevelManager.Instance.Players[0].CharacterHealth as CharacterHealth;
    }
}
