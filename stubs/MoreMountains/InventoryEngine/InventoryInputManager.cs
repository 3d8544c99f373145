// Stand-in for MoreMountains.InventoryEngine.InventoryInputManager (MoreMountains InventoryEngine, as edited by the
// game): opens and closes the inventory screen (no input reading; callers toggle it), raising InventoryOpens and
// InventoryCloses.
using UnityEngine;

namespace MoreMountains.InventoryEngine
{
    public class InventoryInputManager : MonoBehaviour
    {
        public InventoryDisplay TargetInventoryDisplay;

        /// <summary>Whether the inventory may be opened now.</summary>
        public bool canOpenInventory = true;

        public bool InventoryIsOpen { get; protected set; }

        public virtual void SetCanOpenInventory(bool value)
        {
            canOpenInventory = value;
        }

        public virtual void ToggleInventory()
        {
            if (InventoryIsOpen)
            {
                CloseInventory();
            }
            else
            {
                OpenInventory();
            }
        }

        /// <summary>
        /// This stub only sets the flag, focuses the display and raises InventoryOpens;
        /// InventoryEngine's own version also shows the inventory container.
        /// </summary>
        public virtual void OpenInventory()
        {
            if (!canOpenInventory || InventoryIsOpen)
            {
                return;
            }
            InventoryIsOpen = true;
            if (TargetInventoryDisplay != null)
            {
                TargetInventoryDisplay.Focus();
            }
            MMInventoryEvent.Trigger(MMInventoryEventType.InventoryOpens, null, DisplayedInventoryName, null, 0, 0, DisplayedPlayerID);
        }

        public virtual void CloseInventory()
        {
            if (!InventoryIsOpen)
            {
                return;
            }
            InventoryIsOpen = false;
            MMInventoryEvent.Trigger(MMInventoryEventType.InventoryCloses, null, DisplayedInventoryName, null, 0, 0, DisplayedPlayerID);
        }

        private string DisplayedInventoryName => TargetInventoryDisplay != null ? TargetInventoryDisplay.TargetInventoryName : null;

        private string DisplayedPlayerID => TargetInventoryDisplay != null ? TargetInventoryDisplay.PlayerID : "Player1";
    }
}
