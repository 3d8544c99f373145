/*
 * A persistent chest opened through IInteractor.Interact. A coin chest pays a random amount
 * straight to the money handler; any other item goes out as an inventory pick event, unless the
 * target inventory is full. Opening marks the chest used and shows the opened sprite and
 * obtained-item canvas. It also posts an action record, plays a sound, hides the light, saves the
 * inventory and the chest, and raises ChestEvent. Update ticks a 4-second timer whose end hides
 * the canvas. Save data holds only isUsed.
 */
using System;
using MoreMountains.Feedbacks;
using MoreMountains.InventoryEngine;
using MoreMountains.Tools;
using MoreMountains.TopDownEngine;
using TMPro;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;
using static UnityEngine.Rendering.DebugUI;
using static UnityEngine.UI.ContentSizeFitter;

namespace GallaTix.FuryCash.Gameplay
{
    public class Chest : MMPersistentBase, IInteractor, IMinimapInsides, MMEventListener<TimeCounterEvent>
    {
        [Header("Item")]
        [SerializeField] private InventoryItem itemToGive;
        /// <summary>
        /// For coin chests this is overwritten with the rolled amount on each opening.
        /// </summary>
        [SerializeField] private int itemQuantity;
        /// <summary>
        /// Random.Range on ints excludes its upper bound, so minCoins 5 and maxCoins 10 yield 5 to
        /// 9. When the two are equal, it yields minCoins.
        /// </summary>
        [SerializeField] private int minCoins;
        [SerializeField] private int maxCoins;

        [Header("Components")]
        [SerializeField] private SpriteRenderer m_SpriteRenderer;
        [SerializeField] private GameObject obtainedCanvas;
        [SerializeField] private Image obtainedItem;
        [SerializeField] private Text quantityText;
        [SerializeField] private Sprite openedSprite;
        /// <summary>
        /// Replaced in Start by whatever sprite the renderer shows then, so Restart returns to the
        /// scene's initial look.
        /// </summary>
        [SerializeField] private Sprite closedSprite;
        [SerializeField] private SpriteRenderer minimapIcon;
        [SerializeField] private Transform chestLight;

        [Header("Audio Effects")]
        [SerializeField] private AudioSource audioSource;
        [SerializeField] private AudioClip audioClip;

        [Header("Debug")]
        [MMReadOnly, SerializeField] private bool isUsed;

        public bool IsUsed => isUsed;

        /// <summary>
        /// Created in Awake and kept out of Unity serialization.
        /// </summary>
        [NonSerialized] private TimerCounter _timerCounter;

        private Inventory _currentInventory;
        /// <summary>
        /// True from opening until the timer ends; Update ticks the timer only while it is set.
        /// </summary>
        private bool _openChest;
        private bool _updatingTimer;



        private void Awake()
        {
            _timerCounter = new TimerCounter();
            _openChest = false;
        }

        private void Start()
        {
            // Interact replaces this lookup with the item's target inventory before using it.
            _currentInventory = Inventory.FindInventory("KoalaMainInventory", "Player1");
            closedSprite = m_SpriteRenderer.sprite;
            obtainedCanvas.SetActive(false);
            SetActiveMinimapIcon(false);
        }

        private void Update()
        {
            if (_openChest)
            {
                // The flag is set only around this chest's UpdateTimer call, so OnMMEvent reacts
                // only to a TimerEnded event raised while that call is running.
                _updatingTimer = true;
                _timerCounter.UpdateTimer();
                _updatingTimer = false;
            }
        }

        /// <summary>
        /// Used when loading a saved chest: it shows the opened state and raises ChestEvent Open.
        /// It gives no reward and saves nothing.
        /// </summary>
        public void SetOpened()
        {
            isUsed = true;
            gameObject.SetActive(true);
            m_SpriteRenderer.sprite = openedSprite;
            SetActiveChestLight(false);
            UpdateChestCounter();
        }

        private void UpdateChestCounter()
        {
            ChestActionType actionType = isUsed ? ChestActionType.Open : ChestActionType.Closed;
            ChestEvent.Trigger(this, actionType);
        }

        private void NotifyChestOpened()
        {
            ChestEvent.Trigger(this, ChestActionType.OpenSave);
        }

        /// <summary>
        /// Saves the inventory if one is known, then this chest through the extended persistence
        /// manager. The chest save is skipped when the manager is not that type.
        /// </summary>
        private void PersistChestProgress()
        {
            if (_currentInventory != null)
            {
                _currentInventory.SaveInventory();
            }

            MMPersistanceManagerExtended persistenceManager = MMPersistenceManager.Instance as MMPersistanceManagerExtended;
            if (persistenceManager != null)
            {
                persistenceManager.SavePersistentObject(this);
            }
        }

        /// <summary>
        /// A used chest ignores further interaction. Coins are checked before fullness, so they are
        /// paid even with a full inventory. A full inventory raises InventoryFilled and leaves the
        /// chest unused, so it can be tried again later.
        /// </summary>
        public void Interact()
        {
            if (isUsed)
            {
                return;
            }

            string inventoryName = itemToGive.TargetInventoryName;
            string playerID = LevelManager.Instance.Players[0].PlayerID;

            _currentInventory = Inventory.FindInventory(inventoryName, playerID);
            bool inventoryFull = _currentInventory.IsFull;
            string itemID = itemToGive.ItemID;

            if (itemID == "Coin")
            {
                itemQuantity = UnityEngine.Random.Range(minCoins, maxCoins);
                Handlers.MoneyHandler.AddMoneyToPlayer(itemQuantity, ItemSourceType.LevelLoot);
                ChestInteracting();
                return;
            }
            if (inventoryFull)
            {
                ChestEvent.Trigger(this, ChestActionType.InventoryFilled);
            }
            else
            {
                string targetInventoryName = LevelManager.Instance.Players[0].PlayerID;
                MMInventoryEvent.Trigger(MMInventoryEventType.Pick, null, _currentInventory.name, itemToGive, itemQuantity, 0, targetInventoryName, ItemSourceType.LevelLoot);
                ChestInteracting();

            }
        }

        private void ChestInteracting()
        {
            isUsed = true;
            _openChest = true;

            m_SpriteRenderer.sprite = openedSprite;
            obtainedCanvas.SetActive(true);
            obtainedItem.sprite = itemToGive.Icon;
            // The canvas shows itemToGive's icon for coin chests too. The request's callback does
            // nothing with the reply.
            string jsonData = JsonUtility.ToJson(new ActionData()
            {
                type = "Chest",
                action = "Open",
                scene = SceneManager.GetActiveScene().name,
                save_id = GameDataSaveLoaderController.SaveId
            });
            ApiManager.Instance.PostRequest("actions", jsonData,
             json =>
            {
                return;
            }, true);
            // Listening starts here and stops in HideItemPicked, once the 4-second timer ends.
            this.MMEventStartListening();
            _timerCounter.StartCounting(4f);
            audioSource.PlayOneShot(audioClip);
            SetActiveChestLight(false);
            PersistChestProgress();
            NotifyChestOpened();
        }

        private void HideItemPicked()
        {
            _openChest = false;
            this.MMEventStopListening();
            if (obtainedCanvas != null)
            {
                if (obtainedCanvas.activeInHierarchy)
                    obtainedCanvas.SetActive(false);
            }
        }

        private void SetActiveChestLight(bool isActive)
        {
            chestLight.gameObject.SetActive(isActive);
        }

        /// <summary>
        /// Resets only the sprite and the used flag; the light stays off and nothing is saved.
        /// </summary>
        [ContextMenu("Reset")]
        public void Restart()
        {
            m_SpriteRenderer.sprite = closedSprite;

            isUsed = false;
        }

        public void SetActiveInside(bool isActive)
        {
            SetActiveMinimapIcon(isActive);
        }

        private void SetActiveMinimapIcon(bool isActive)
        {
            minimapIcon.gameObject.SetActive(isActive);
        }

        public override string OnSave()
        {
            return JsonUtility.ToJson(new ChestData { isUsedSaved = isUsed });
        }

        /// <summary>
        /// Null data leaves the current state as it is. A saved unused state does not close a chest
        /// that is already open.
        /// </summary>
        public override void OnLoad(string data)
        {
            if (data == null)
            {
                return;
            }

            ChestData chestData = JsonUtility.FromJson<ChestData>(data);
            isUsed = chestData.isUsedSaved;
            if (isUsed)
            {
                SetOpened();
            }
        }


        public virtual void OnMMEvent(TimeCounterEvent eventType)
        {
            if (eventType.EventType == TimeCounterTypes.TimerEnded && _updatingTimer)
            {
                HideItemPicked();
            }
        }
    }
}
