/*
 * Runs a mission-giving character through its states on top of a dialogue zone. SetData loads the
 * character data, item picker and inventory and starts at FirstDialoge, and SetInitialState can
 * then jump to a saved state. When the zone activates, ValidateRecquirements checks the inventory.
 * When a conversation ends, DialogueFinished moves the state on, gives or removes items and swaps
 * the lines the zone shows next. Events report talks, messages, mission titles and the ids of the
 * next characters.
 */
using System;
using System.Collections.Generic;
using GallaTix.FuryCash.Entities;
using MoreMountains.InventoryEngine;
using MoreMountains.Tools;
using MoreMountains.TopDownEngine;
using UnityEngine;

namespace GallaTix.FuryCash.Gameplay
{
    public class NPC : MonoBehaviour
    {
        /// <summary>
        /// Raised with true when the zone activates and with false after each finished
        /// conversation, so listeners can bracket a talk.
        /// </summary>
        public event Action<bool> OnTalkWithNPC;
        
        /// <summary>
        /// A public delegate field, not an event. SetDialogues raises it with the mission title
        /// each time the lines are replaced, if the title is non-empty.
        /// </summary>
        public Action<string,NPC> MainDialogFinished;
        public event Action<List<string>> OnRolePlayed;
        
        /// <summary>
        /// Action triggered when an message will be shown
        /// </summary>
        public event Action<string> OnMessageShown;
        
        [SerializeField] private DialogueZone dialogueZone;
        [MMReadOnly]
        [SerializeField] private NPCData npcData;
        private ItemPicker picker;
        private Inventory inventory;
        
        [MMReadOnly]
        [SerializeField]private NPCState npcState;
        
        [MMReadOnly]
        [SerializeField]private string missionId;
        
        /// <summary>
        /// Set in SetData from whether itemsToComplete has entries. It decides whether the first
        /// dialogue leads to WaitingForItemsToComplete or straight to StandBy.
        /// </summary>
        private bool hasItemsToComplete;
        /// <summary>
        /// Written only by ValidateRecquirements on zone activation and read by DialogueFinished,
        /// so the check must run before the conversation ends for the mission to complete.
        /// </summary>
        private bool recquiredItemsObtained;

        private void Start()
        {
            dialogueZone.OnDialogueFinished.AddListener(DialogueFinished);
            dialogueZone.OnActivation.AddListener(ValidateRecquirements);
        }

        /// <summary>
        /// Call this before the other public methods. It activates the object, stores collaborators
        /// that later code uses without null checks, and resets to FirstDialoge with the main lines
        /// loaded.
        /// </summary>
        public void SetData(string missionId,NPCData npcData, ItemPicker picker,Inventory inventory)
        {
            gameObject.SetActive(true);
            this.npcData = npcData;
            this.picker = picker;
            this.inventory = inventory;
            this.missionId = missionId;
            npcState = NPCState.FirstDialoge;
            hasItemsToComplete = npcData.itemsToComplete.Count > 0;
            recquiredItemsObtained = false;
            SetDialogues(npcData.mainDialogues);
            dialogueZone.ShowPrompt();
        }

        /// <summary>
        /// Restores a saved state after SetData. Any state past FirstDialoge reapplies the
        /// permanent lines and enabled objects. StandBy also hides the prompt and disables objects.
        /// </summary>
        public void SetInitialState(NPCState state)
        {
            npcState = state;
            if (npcState == NPCState.FirstDialoge) return;
            
            SetDialogues(npcData?.permanentDialog);
            
            foreach (var gameObject in npcData?.objectsToEnable)
            {
                gameObject.SetActive(true);
            }

            if (npcState == NPCState.StandBy)
            {
                // Mirrors the live flow, where the end lines set at validation stay in place after
                // the items are handed over.
                if (hasItemsToComplete)
                {
                    SetDialogues(npcData?.endDialog);
                }
                
                dialogueZone.AlwaysShowPrompt = false;
                dialogueZone.HidePrompt();
                foreach (var gameObject in npcData?.objectsToDisable)
                {
                    gameObject.SetActive(false);
                }
            }
        }

        /// <summary>
        /// Before SetData or after Clear, npcData is null and the record keeps its default fields.
        /// The status is the enum's integer value.
        /// </summary>
        public NPCStoredData GetNPCState()
        {
            NPCStoredData storedData = new NPCStoredData();
            if (npcData != null)
            {
                storedData.id = npcData.id;
                storedData.missionId = missionId;
                storedData.status = (int)npcState;
            }
            return storedData;
        }

        /// <summary>
        /// npcState, the zone's lines and the object's active state are left as they are;
        /// OnTalkWithNPC and MainDialogFinished keep their subscribers.
        /// </summary>
        public void Clear()
        {
            npcData = null;
            picker = null;
            inventory = null;
            missionId = string.Empty;
            OnRolePlayed = null;
            OnMessageShown = null;
            hasItemsToComplete = false;
            recquiredItemsObtained = false;
        }

        /// <summary>
        /// Acts only in WaitingForItemsToComplete. The flag starts true and any short entry clears
        /// it: needing 3 of an item while holding 2 keeps the permanent lines, while meeting every
        /// entry switches to the end lines.
        /// </summary>
        private void ValidateRecquirements()
        {
            OnTalkWithNPC?.Invoke(true);
            if (npcState == NPCState.WaitingForItemsToComplete)
            {
                recquiredItemsObtained = true;
                foreach (var itemToComplete in npcData.itemsToComplete)
                {
                    if (inventory.GetQuantity(itemToComplete.item.ItemID) < itemToComplete.quantity)
                    {
                        recquiredItemsObtained = false;
                    }
                }

                if (recquiredItemsObtained)
                {
                    SetDialogues(npcData?.endDialog);
                }
            }
        }
        
        /// <summary>
        /// From FirstDialoge it loads the permanent lines, enables objects, gives items, then moves
        /// on. From WaitingForItemsToComplete it completes only if the last activation found all
        /// items.
        /// </summary>
        private void DialogueFinished()
        {
            if (npcState == NPCState.FirstDialoge)
            {
                // The title message waits one second, so it follows the received-items message
                // raised below.
                LeanTween.delayedCall(1f, () =>
                {
                    if (!string.IsNullOrEmpty(npcData.missionTitle))
                    {
                        OnMessageShown?.Invoke(npcData.missionTitle);
                    }
                });
                SetDialogues(npcData?.permanentDialog);
                foreach (var gameObject in npcData?.objectsToEnable)
                {
                    gameObject.SetActive(true);
                }

                GiveItemsToPlayer(npcData.givenItems);
                npcState = hasItemsToComplete ? NPCState.WaitingForItemsToComplete : NPCState.StandBy;
                if(!hasItemsToComplete) FinishNPCInteraction();
            }
            else if (npcState == NPCState.WaitingForItemsToComplete)
            {
                if (recquiredItemsObtained)
                {
                    RemoveItemsFromInventory();
                    GiveItemsToPlayer(npcData.givenItemsAfterCompleteMission);
                    npcState = NPCState.StandBy;
                    FinishNPCInteraction();
                }
            }
            else if (npcState == NPCState.StandBy)
            {
                dialogueZone.AlwaysShowPrompt = false;
                dialogueZone.HidePrompt();
            }
            OnTalkWithNPC?.Invoke(false);
        }

        /// <summary>
        /// The common end of both paths into StandBy. Unless the character is single, it passes the
        /// next characters' ids to OnRolePlayed.
        /// </summary>
        private void FinishNPCInteraction()
        {
            dialogueZone.HidePrompt();
            foreach (var gameObject in npcData?.objectsToDisable)
            {
                gameObject.SetActive(false);
            }

            if (!npcData.isSingle)
            {
                OnRolePlayed?.Invoke(npcData.idNextNPCs);
            }
        }

        /// <summary>
        /// The one picker is reassigned and reinitialised for each item. Two items give a single
        /// message with each name on its own line; an empty list raises nothing.
        /// </summary>
        private void GiveItemsToPlayer(List<InventoryItem> givenItems)
        {
            
            string message = string.Empty;
            foreach (var item in givenItems)
            {
                picker.Item = item;
                picker.Initialization();
                picker.Pick();
                message += ("\n" + item.ItemName);
            }
            if (!string.IsNullOrEmpty(message))
            {
                OnMessageShown?.Invoke("Has recibido:" + message);
            }
        }

        private void RemoveItemsFromInventory()
        {
            foreach (var itemToComplete in npcData.itemsToComplete)
            {
                inventory.RemoveItemByID(itemToComplete.item.ItemID, itemToComplete.quantity);
            }
        }
        
        /// <summary>
        /// Replaces the zone's lines with one element per string, in order.
        /// </summary>
        private void SetDialogues(List<string> dialogues)
        {
            dialogueZone.Dialogue = new DialogueElement[dialogues.Count];
            for (int i = 0; i < dialogueZone.Dialogue.Length; i++)
            {
                var element = new DialogueElement();
                element.DialogueLine = dialogues[i];
                dialogueZone.Dialogue[i] = element;
            }
            
            if (!string.IsNullOrEmpty(npcData.missionTitle))
            {
                MainDialogFinished?.Invoke(npcData.missionTitle,this);
            }
        }
    }
}
