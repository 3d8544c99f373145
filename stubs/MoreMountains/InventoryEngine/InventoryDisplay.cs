// Stand-in for MoreMountains.InventoryEngine.InventoryDisplay (MoreMountains InventoryEngine): the on-screen grid of an
// inventory. Nothing is drawn; it knows its inventory and whether it has the focus.
using UnityEngine;

namespace MoreMountains.InventoryEngine
{
    public class InventoryDisplay : MonoBehaviour
    {
        public string TargetInventoryName = "MainInventory";
        public string PlayerID = "Player1";

        /// <summary>True after Focus until another display takes it.</summary>
        public bool IsFocused { get; protected set; }

        public Inventory TargetInventory => Inventory.FindInventory(TargetInventoryName, PlayerID);

        /// <summary>Gives this display the input focus.</summary>
        public virtual void Focus()
        {
            foreach (InventoryDisplay display in FindObjectsOfType<InventoryDisplay>())
            {
                display.IsFocused = false;
            }
            IsFocused = true;
        }
    }
}
