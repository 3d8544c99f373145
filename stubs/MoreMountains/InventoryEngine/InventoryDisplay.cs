// Stand-in for MoreMountains.InventoryEngine.InventoryDisplay (MoreMountains InventoryEngine): the on-screen grid of an
// inventory. Nothing is drawn; it knows its inventory; focusing selects its first usable slot.
using UnityEngine;
using UnityEngine.EventSystems;

namespace MoreMountains.InventoryEngine
{
    public class InventoryDisplay : MonoBehaviour
    {
        public string TargetInventoryName = "MainInventory";
        public string PlayerID = "Player1";

        public Inventory TargetInventory => Inventory.FindInventory(TargetInventoryName, PlayerID);

        /// <summary>Makes its first active, interactable slot the selection.</summary>
        public virtual void Focus()
        {
            if (EventSystem.current == null)
            {
                return;
            }
            foreach (InventorySlot slot in GetComponentsInChildren<InventorySlot>())
            {
                if (slot.isActiveAndEnabled && slot.interactable)
                {
                    EventSystem.current.SetSelectedGameObject(slot.gameObject);
                    return;
                }
            }
        }
    }
}
