/*
 * Hides living enemies while a conversation, the minimap, a teleport or a puzzle is active, and
 * brings them back afterwards. The enemy list is collected once from a parent transform.
 * Conversation callbacks come from the dialogue system and the other triggers arrive as named game
 * events, and both are routed to the same pair of hide and restore methods.
 */
using MoreMountains.InventoryEngine;
using MoreMountains.Tools;
using MoreMountains.TopDownEngine;
using PixelCrushers.DialogueSystem;
using UnityEngine;
using UnityEngine.UI;

namespace GallaTix.FuryCash.Handlers
{
    public class EnemiesManager : MonoBehaviour, MMEventListener<MMGameEvent>
    {
        [SerializeField]
        private MissionsManager missionsManager;
        [SerializeField]
        private Transform enemiesParent;

        AIBrain[] enemies;

        /// <summary>
        /// Collected once here because GetComponentsInChildren skips inactive objects by default,
        /// so a rescan while enemies are hidden would miss them.
        /// </summary>
        void Awake()
        {
            enemies = enemiesParent.GetComponentsInChildren<AIBrain>();
        }

        private void OnEnable()
        {
            // The callbacks are added only if the dialogue manager already exists when this
            // component is enabled.
            if (DialogueManager.instance != null)
            {
                DialogueManager.instance.conversationStarted += OnConversationStarted;
                DialogueManager.instance.conversationEnded += OnConversationEnded;
            }
            
            this.MMEventStartListening();
        }

        public void OnConversationEnded(Transform t)
        {
            foreach (var enemy in enemies)
            {
                // Dead enemies and enemies without a Character component are left alone, so a
                // killed enemy is not brought back. The brain is reset after the object is
                // reactivated.
                if (enemy.TryGetComponent<Character>(out Character character) && character.ConditionState.CurrentState != CharacterStates.CharacterConditions.Dead)
                {
                    enemy.gameObject.SetActive(true);
                    enemy.ResetBrain();
                }
            }
        }
        public void OnConversationStarted(Transform t)
        {
            foreach (var enemy in enemies)
            {
                if (enemy.TryGetComponent<Character>(out Character character) && character.ConditionState.CurrentState != CharacterStates.CharacterConditions.Dead)
                {
                    enemy.gameObject.SetActive(false);
                }
            }
        }

        private void OnDisable()
        {
            if (DialogueManager.instance != null)
            {
                DialogueManager.instance.conversationStarted -= OnConversationStarted;
                DialogueManager.instance.conversationEnded -= OnConversationEnded;
            }

            this.MMEventStopListening();
        }

        public void OnMMEvent(MMGameEvent eventType)
        {
            // Each listed name either hides or restores the enemies. The methods do not use the
            // transform argument, so null is passed. Other event names are ignored.
            switch (eventType.EventName)
            {
                case "MinimapOpened":
                case "TeleportEntered":
                case "PuzzleStarted":
                    OnConversationStarted(null);
                    break;
                case "MinimapClosed":
                case "TeleportExited":
                case "PuzzleEnded":
                    OnConversationEnded(null);
                    break;
            }
        }
    }
}
