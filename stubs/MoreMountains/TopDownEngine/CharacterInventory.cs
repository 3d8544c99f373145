// Stand-in for MoreMountains.TopDownEngine.CharacterInventory (MoreMountains TopDownEngine): binds a character to its
// inventories (found by name and the character's player ID) and makes the character their owner.
using MoreMountains.InventoryEngine;
using UnityEngine;

namespace MoreMountains.TopDownEngine
{
    public class CharacterInventory : CharacterAbility
    {
        [Header("Inventories")]
        public string MainInventoryName = "MainInventory";
        public string WeaponInventoryName = "WeaponInventory";

        public Inventory WeaponInventory { get; protected set; }

        /// <summary>The player ID of the character.</summary>
        protected virtual string PlayerID => _character != null ? _character.PlayerID : "Player1";

        /// <summary>Finds the inventories and sets their owner.</summary>
        protected override void Initialization()
        {
            base.Initialization();
            WeaponInventory = Inventory.FindInventory(WeaponInventoryName, PlayerID);
            GameObject owner = _character != null ? _character.gameObject : gameObject;
            foreach (Inventory inventory in new[] { Inventory.FindInventory(MainInventoryName, PlayerID), WeaponInventory })
            {
                if (inventory != null)
                {
                    inventory.SetOwner(owner);
                }
            }
        }
    }
}
