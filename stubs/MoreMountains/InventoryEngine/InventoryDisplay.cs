// Stand-in for MoreMountains.InventoryEngine.InventoryDisplay (MoreMountains InventoryEngine): the on-screen grid of an
// inventory. Nothing is drawn; it knows its inventory and whether it has the focus; focusing selects its first usable slot.
using UnityEngine;
using UnityEngine.EventSystems;

namespace MoreMountains.InventoryEngine
{
    public class InventoryDisplay : MonoBehaviour
    {
        public string TargetInventoryName = "MainInventory";
        public string PlayerID = "Player1";

        /// <summary>True after Focus until another display takes it.</summary>
        public bool IsFocused { get; protected set; }

        public Inventory TargetInventory => Inventory.FindInventory(TargetInventoryName, PlayerID);

        /// <summary>Gives this display the input focus: its first active, interactable slot becomes the selection.</summary>
        public virtual void Focus()
        {
            foreach (InventoryDisplay display in FindObjectsOfType<InventoryDisplay>())
            {
                display.IsFocused = false;
            }
            IsFocused = true;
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
