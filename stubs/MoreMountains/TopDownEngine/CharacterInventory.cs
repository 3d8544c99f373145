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
        public string HotbarInventoryName = "HotbarInventory";

        public Inventory MainInventory { get; protected set; }
        public Inventory WeaponInventory { get; protected set; }
        public Inventory HotbarInventory { get; protected set; }

        /// <summary>The player ID of the character.</summary>
        protected virtual string PlayerID => _character != null ? _character.PlayerID : "Player1";

        protected override void Initialization()
        {
            base.Initialization();
            Setup();
        }

        /// <summary>Finds the inventories and sets their owner.</summary>
        public virtual void Setup()
        {
            MainInventory = Inventory.FindInventory(MainInventoryName, PlayerID);
            WeaponInventory = Inventory.FindInventory(WeaponInventoryName, PlayerID);
            HotbarInventory = Inventory.FindInventory(HotbarInventoryName, PlayerID);
            GameObject owner = _character != null ? _character.gameObject : gameObject;
            foreach (Inventory inventory in new[] { MainInventory, WeaponInventory, HotbarInventory })
            {
                if (inventory != null)
                {
                    inventory.SetOwner(owner);
                }
            }
        }
    }
}
