// Stand-in for MoreMountains.InventoryEngine.ItemPicker (MoreMountains InventoryEngine, as edited by the game): a pickup
// that gives its item to the target inventory when a player walks into it or Pick is called. The item is handed over
// through a Pick MMInventoryEvent, which the target inventory applies.
using MoreMountains.TopDownEngine;
using UnityEngine;

namespace MoreMountains.InventoryEngine
{
    public class ItemPicker : MonoBehaviour
    {
        [Header("Item to pick")]
        public InventoryItem Item;
        public int Quantity = 1;

        [Header("Conditions")]
        public bool DisableObjectWhenDepleted = false;

        [Header("Debug")]
        public int RemainingQuantity;

        protected Inventory _targetInventory;
        protected int _pickedQuantity = 0;
        protected bool _initialized = false;

        protected virtual void Start()
        {
            if (!_initialized)
            {
                Initialization();
            }
        }

        /// <summary>Resets the quantity left to pick to Quantity.</summary>
        public virtual void Initialization()
        {
            RemainingQuantity = Quantity;
            _initialized = true;
        }

        /// <summary>Picks when a player character (or an object tagged Player) enters the trigger.</summary>
        public virtual void OnTriggerEnter2D(Collider2D collider)
        {
            if (collider == null || Item == null)
            {
                return;
            }
            Character character = collider.gameObject.GetComponentInParent<Character>();
            if (character != null)
            {
                if (character.CharacterType != Character.CharacterTypes.Player)
                {
                    return;
                }
                Pick(Item.TargetInventoryName, character.PlayerID);
                return;
            }
            if (collider.CompareTag("Player"))
            {
                Pick(Item.TargetInventoryName);
            }
        }

        /// <summary>Picks the item into its own target inventory for the first player.</summary>
        public virtual void Pick()
        {
            if (Item == null)
            {
                return;
            }
            Pick(Item.TargetInventoryName);
        }

        /// <summary>Gives the item to the named inventory of the player, if it can take it.</summary>
        public virtual void Pick(string targetInventoryName, string playerID = "Player1")
        {
            FindTargetInventory(targetInventoryName, playerID);
            if (_targetInventory == null || Item == null)
            {
                return;
            }

            if (!Pickable())
            {
                PickFail();
                return;
            }

            DetermineMaxQuantity();
            if (_pickedQuantity <= 0)
            {
                PickFail();
                return;
            }

            MMInventoryEvent.Trigger(MMInventoryEventType.Pick, null, _targetInventory.name, Item, _pickedQuantity, 0, playerID, ItemSourceType.Pickable);

            if (Item.Pick(playerID))
            {
                RemainingQuantity -= _pickedQuantity;
                PickSuccess();
                DisableObjectIfNeeded();
            }
        }

        /// <summary>Finds the inventory the item goes to.</summary>
        public virtual void FindTargetInventory(string targetInventoryName, string playerID)
        {
            _targetInventory = null;
            if (string.IsNullOrEmpty(targetInventoryName))
            {
                return;
            }
            _targetInventory = Inventory.FindInventory(targetInventoryName, playerID);
        }

        /// <summary>How much is picked this time: what is left, limited to what the inventory can still hold.</summary>
        protected virtual void DetermineMaxQuantity()
        {
            _pickedQuantity = Mathf.Min(Quantity, RemainingQuantity);
            if (_targetInventory != null)
            {
                _pickedQuantity = Mathf.Min(_pickedQuantity, RoomFor(_targetInventory, Item));
            }
        }

        /// <summary>True when there is something left and the inventory has room for it.</summary>
        public virtual bool Pickable()
        {
            if (RemainingQuantity <= 0)
            {
                return false;
            }
            if (_targetInventory == null)
            {
                return true;
            }
            return RoomFor(_targetInventory, Item) > 0;
        }

        protected virtual void PickSuccess()
        {
        }

        protected virtual void PickFail()
        {
        }

        protected virtual void DisableObjectIfNeeded()
        {
            if (DisableObjectWhenDepleted && RemainingQuantity <= 0)
            {
                gameObject.SetActive(false);
            }
        }

        private static int RoomFor(Inventory inventory, InventoryItem item)
        {
            if (inventory.Content == null || item == null)
            {
                return 0;
            }
            int maximumStack = Mathf.Max(1, item.MaximumStack);
            int room = 0;
            foreach (InventoryItem slot in inventory.Content)
            {
                if (InventoryItem.IsNull(slot))
                {
                    room += maximumStack;
                }
                else if (slot.ItemID == item.ItemID)
                {
                    room += Mathf.Max(0, maximumStack - slot.Quantity);
                }
            }
            return room;
        }
    }
}
