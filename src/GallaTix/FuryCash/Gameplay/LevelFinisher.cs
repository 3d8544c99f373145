/*
 * Lets the player leave the level once a required item is in their inventory or, when enabled, a
 * named quest has reached a chosen state. Interact checks both conditions for the first player. It
 * hands the level change to a GoToLevelEntryPoint component on the same object, which is cached in
 * Awake.
 */
using MoreMountains.InventoryEngine;
using MoreMountains.Tools;
using MoreMountains.TopDownEngine;
using PixelCrushers.DialogueSystem;
using UnityEngine;
using UnityEngine.UI;

using Object = UnityEngine.Object;

namespace GallaTix.FuryCash.Gameplay
{
    [RequireComponent(typeof(Collider2D))]
    public class LevelFinisher : MonoBehaviour
    {
        [Header("Dependencies")]
        [SerializeField] private BaseItem itemToValidate;
        [SerializeField] private Text endText;

        [Header("Progression Requirements")]
        [SerializeField] private bool allowQuestStateAlternative;
        [SerializeField] private string requiredQuestName;
        [SerializeField] private QuestState requiredQuestState = QuestState.Success;

        [Header("Settings")]
        [SerializeField] private LevelFinisherSettingsSO settings;

        [TextArea][SerializeField] private string finalText;

        public bool IsUsed { get; private set; }

        private GoToLevelEntryPoint _goToLevelEntryPoint;

        private void Awake()
        {
            _goToLevelEntryPoint = GetComponent<GoToLevelEntryPoint>();
        }

        public void Interact()
        {
            // Only the first registered player is checked, so LevelManager must already hold at
            // least one player.
            string playerId = LevelManager.Instance.Players[0].PlayerID;

            if (HasRequiredItem(playerId) || HasRequiredQuestState())
            {
                GoToNextLevel();
            }
        }

        private bool HasRequiredItem(string playerId)
        {
            if (itemToValidate == null)
            {
                return false;
            }

            // The inventory is looked up by the item's own target inventory name plus the player
            // ID; a missing inventory counts as not having the item.
            var inventory = Inventory.FindInventory(itemToValidate.TargetInventoryName, playerId);
            return inventory != null && inventory.InventoryContains(itemToValidate.ItemID).Count > 0;
        }

        private bool HasRequiredQuestState()
        {
            // The quest route stays off unless the flag is set and a non-blank quest name is
            // given.
            if (!allowQuestStateAlternative || string.IsNullOrWhiteSpace(requiredQuestName))
            {
                return false;
            }

            return QuestLog.GetQuestState(requiredQuestName) == requiredQuestState;
        }

        public void GoToNextLevel()
        {
            // Without a GoToLevelEntryPoint on this object, meeting the requirements does nothing.
            if (_goToLevelEntryPoint != null)
            {
                _goToLevelEntryPoint.GoToNextLevel();
            }
        }
    }
}
