// Stand-in for MoreMountains.TopDownEngine.KeyOperatedZone (MoreMountains TopDownEngine): a zone that, when it requires a
// key, opens only if the activating character's inventory holds the key item (which is used), then raises KeyAction.
using MoreMountains.InventoryEngine;
using UnityEngine;
using UnityEngine.Events;

namespace MoreMountains.TopDownEngine
{
    public class KeyOperatedZone : ButtonActivated
    {
        [Header("Key")]
        public bool RequiresKey = true;
        public string KeyID;
        public UnityEvent KeyAction = new UnityEvent();

        public override void TriggerButtonAction()
        {
            if (!CheckNumberOfUses())
            {
                PromptError();
                return;
            }
            if (_collidingObject == null)
            {
                return;
            }
            if (RequiresKey)
            {
                Character character = _collidingObject.GetComponentInParent<Character>();
                if (character == null)
                {
                    PromptError();
                    return;
                }
                Inventory inventory = Inventory.FindInventory("MainInventory", character.PlayerID);
                if (inventory == null || inventory.InventoryContains(KeyID).Count == 0)
                {
                    PromptError();
                    return;
                }
                inventory.UseItem(KeyID);
            }
            TriggerKeyAction();
            ActivateZone();
        }

        protected virtual void TriggerKeyAction()
        {
            KeyAction?.Invoke();
        }
    }
}
