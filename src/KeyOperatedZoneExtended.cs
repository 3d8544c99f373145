/*
 * Key-operated zone that looks for the key in a named inventory belonging to the colliding
 * character's player. It consumes the key with UseItem and then triggers and activates the zone;
 * each failed check calls PromptError. Zones that need no key activate at once.
 */
using MoreMountains.InventoryEngine;
using MoreMountains.TopDownEngine;
using UnityEngine;

public class KeyOperatedZoneExtended : KeyOperatedZone
{
    [Tooltip("The name of the inventory where do you want to looking for the key")]
    public string inventoryToLook;

    public override void TriggerButtonAction()
    {
        // The use limit is checked before the collider, so an exhausted zone shows its error even
        // with nothing colliding.
        if (!CheckNumberOfUses())
        {
            PromptError();
            return;
        }

        // With nothing colliding, the method returns without any prompt.
        if (_collidingObject == null) { return; }
        if (RequiresKey)
        {
            LookingItemOverInventory();
        }
        else
        {
            TriggerKeyAction();
            ActivateZone();
        }
    }

    protected virtual void LookingItemOverInventory()
    {

        if (_collidingObject == null)
        {
            Debug.LogError("Error: _collidingObject es null.");
            PromptError();
            return;
        }
        Debug.Log($"Colisionando con: {_collidingObject.name}");
        // GetComponentInParent also checks the object itself, so the collider can sit on the
        // character or on any child of it.
        var targetCharacter = _collidingObject.GetComponentInParent<Character>();

        if (targetCharacter == null)
        {
            Debug.LogError("Error: No se encontró un componente Character en _collidingObject ni en sus padres.");
            PromptError();
            return;
        }

        // FindInventory needs both the inventory name and the player ID, so a blank ID stops the
        // lookup.
        if (targetCharacter.PlayerID == null || targetCharacter.PlayerID == "")
        {
            Debug.LogError("Error: Character encontrado, pero PlayerID es null o vacío.");
            PromptError();
            return;
        }

        Debug.Log($"PlayerID encontrado: {targetCharacter.PlayerID}");
        Inventory _inventory = Inventory.FindInventory(inventoryToLook, targetCharacter.PlayerID);

        if (_inventory == null)
        {
            Debug.LogError($"Error: No se encontró el inventario para el jugador {targetCharacter.PlayerID}");
            PromptError();
            return;
        }

        // True when InventoryContains returns at least one entry for KeyID.
        if (!InventoryContainsItem(_inventory, KeyID))
        {
            Debug.Log($"No tiene el objeto con ID: {KeyID}");
            PromptError();
            return;
        }


        // The before and after checks log whether UseItem took the key out of the inventory.
        Debug.Log($"Antes de usar la llave: {InventoryContainsItem(_inventory, KeyID)}");

        _inventory.UseItem(KeyID);

        Debug.Log($"Después de usar la llave: {InventoryContainsItem(_inventory, KeyID)}");

        Debug.Log($"Activando zona...");
        TriggerKeyAction();
        ActivateZone();

    }

    private bool InventoryContainsItem(Inventory inventory, string itemID)
    {
        return inventory.InventoryContains(itemID).Count > 0;
    }
}
