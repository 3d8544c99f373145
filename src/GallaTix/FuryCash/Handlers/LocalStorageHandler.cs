/*
 * Saves and restores game progress as one JSON string in PlayerPrefs. Awake reads the stored
 * GameData or starts a blank one. Start waits for the end of the first frame, then pushes that
 * data into the scene: the player's damage level and inventory, opened chests, picked items and
 * missions. SaveAllGame rebuilds GameData from the live scene and the money and time handlers,
 * stores it and shows a message. Chests and pickable items are linked between save and load only
 * by GameObject name.
 */
using System.Collections;
using System.Collections.Generic;
using GallaTix.FuryCash.Entities;
using GallaTix.FuryCash.Gameplay;
using GallaTix.FuryCash.UI;
using MoreMountains.InventoryEngine;
using MoreMountains.TopDownEngine;
using UnityEngine;

namespace GallaTix.FuryCash.Handlers
{
    public class LocalStorageHandler : MonoBehaviour
    {
        [SerializeField]
        private List<InventoryItem> availableItems;
        [SerializeField]
        private TimeOfDayHandler timeOfDayHandler;
        [SerializeField]
        private MoneyHandler moneyHandler;
        [SerializeField]
        private MissionsManager missionsManager;
        [SerializeField]
        private Inventory inventory;
        [SerializeField]
        private EquipablesHandler equipablesHandler;
        [SerializeField]
        private UI_Quests uiQuests;

        [Header("Component Parents")]
        [SerializeField]
        private Transform chestsParent;
        [SerializeField]
        private Transform npcsParent;
        [SerializeField]
        private Transform pickableItemsParent;

        private CharacterBattle characterBattle;
        private Health playerHealth;

        /// <summary>
        /// Filled in Awake and read by the Start loaders; each save replaces it with a fresh
        /// instance.
        /// </summary>
        private GameData gameData;

        /// <summary>
        /// The whole save lives under this single key. ClearSavedData deletes it, so the next Awake
        /// starts from a new GameData.
        /// </summary>
        private const string DATA_KEY = "Player_Data";
        private void Awake()
        {
            if (PlayerPrefs.HasKey(DATA_KEY))
            {
                string DATA = PlayerPrefs.GetString(DATA_KEY);
                gameData = JsonUtility.FromJson<GameData>(DATA);
                Debug.Log("Loading data: " + DATA);
            }
            else
            {
                gameData = new GameData();
            }
        }

        [ContextMenu("Clear saved data")]
        public void ClearSavedData()
        {
            PlayerPrefs.DeleteKey(DATA_KEY);
        }

        //Cargar datos
        IEnumerator Start()
        {
            // Loading waits until the end of the first frame, after that frame's Start calls have
            // run, so scene objects such as the player are set up before saved state is applied to
            // them.
            yield return new WaitForEndOfFrame();
            LoadPlayerFeatures();
            LoadChests();
            LoadCollectables();
            if (missionsManager != null)
            {
                missionsManager.LoadMission(gameData.missionsData, npcsParent);
            }
        }

        private void LoadPlayerFeatures()
        {
            if (inventory == null)
            {
                Debug.LogWarning($"{nameof(LocalStorageHandler)} on {name} is missing its {nameof(inventory)} reference.", this);
                return;
            }

            // The owner may still be unset here; ResolveInventoryOwner then falls back to the
            // level's first player.
            GameObject player = ResolveInventoryOwner();
            if (player == null)
            {
                Debug.LogWarning($"{nameof(LocalStorageHandler)} on {name} couldn't resolve an inventory owner for {inventory.name}.", this);
                return;
            }

            playerHealth = player.GetComponent<Health>();
            characterBattle = player.GetComponent<CharacterBattle>();
            if (characterBattle != null)
            {
                characterBattle.ChangeDamageDoneByWeapon(gameData.attackLevel);
            }
            else
            {
                Debug.LogWarning($"{nameof(LocalStorageHandler)} on {name} couldn't find {nameof(CharacterBattle)} on {player.name}.", this);
            }

            // Saved items are matched to availableItems by ItemID; an ID with no match in that
            // list is skipped without a warning.
            foreach (ItemObtained item in gameData.obtainedItems)
            {
                InventoryItem foundInventoryItem = availableItems.Find(i => i != null && i.ItemID == item.itemId);
                if (foundInventoryItem != null)
                {
                    // Items the equipables handler reports as default are not added. When no
                    // handler is assigned, every matched item is added with its saved quantity.
                    if (!equipablesHandler || (equipablesHandler && !equipablesHandler.HasDefaultItem(foundInventoryItem.ItemID, out _)))
                    {
                        inventory.AddItem(foundInventoryItem, item.quantity);
                    }
                }
            }
        }

        /// <summary>
        /// Returns the inventory's owner when set. Otherwise it takes the first player of the
        /// LevelManager singleton and makes it the owner, so later calls return it directly.
        /// Returns null when neither exists.
        /// </summary>
        private GameObject ResolveInventoryOwner()
        {
            if (inventory.Owner != null)
            {
                return inventory.Owner;
            }

            if (MoreMountains.Tools.MMSingleton<LevelManager>.Instance != null
                && MoreMountains.Tools.MMSingleton<LevelManager>.Instance.Players != null
                && MoreMountains.Tools.MMSingleton<LevelManager>.Instance.Players.Count > 0)
            {
                GameObject player = MoreMountains.Tools.MMSingleton<LevelManager>.Instance.Players[0].gameObject;
                inventory.SetOwner(player);
                return player;
            }

            return null;
        }

        /// <summary>
        /// Collects T under parent, inactive children included. Without a parent it falls back to
        /// every T in the scene with a warning, and to an empty list if there are none, so callers
        /// never receive null.
        /// </summary>
        private List<T> ResolveComponentsFromParent<T>(Transform parent, string parentFieldName) where T : Component
        {
            if (parent != null)
            {
                return new List<T>(parent.GetComponentsInChildren<T>(true));
            }

            T[] sceneComponents = FindObjectsOfType<T>(true);
            if (sceneComponents.Length > 0)
            {
                Debug.LogWarning($"{nameof(LocalStorageHandler)} on {name} is missing {parentFieldName}. Falling back to all scene {typeof(T).Name} components.", this);
                return new List<T>(sceneComponents);
            }

            Debug.LogWarning($"{nameof(LocalStorageHandler)} on {name} is missing {parentFieldName} and couldn't find any {typeof(T).Name} components in the scene.", this);
            return new List<T>();
        }

        private void LoadChests()
        {
            List<Chest> chests = ResolveComponentsFromParent<Chest>(chestsParent, nameof(chestsParent));

            foreach (ChestStoredData storedChest in gameData.chests)
            {
                // Matching is by name, so when two chests share a name only the first found is
                // restored. Saved names with no chest are ignored.
                Chest chest = chests.Find(c => c.name == storedChest.name);
                // Only opened chests are changed; a chest saved as closed keeps whatever state the
                // scene gives it.
                if (chest != null && storedChest.isOpened)
                {
                    chest.SetOpened();
                }
            }
        }

        private void LoadCollectables()
        {
            List<PickableItem> pickableItems = ResolveComponentsFromParent<PickableItem>(pickableItemsParent, nameof(pickableItemsParent));

            foreach (ItemPicked itemPicked in gameData.pickedItems)
            {
                PickableItem found = pickableItems.Find(p => p.name == itemPicked.name);
                if (found != null && itemPicked.picked)
                {
                    found.SetPicked();
                }
            }
        }

        //Guardar datos
        public void SaveAllGame()
        {
            // A fresh GameData is needed because the save steps append to its lists; reusing the
            // loaded data would duplicate every entry.
            gameData = new GameData();

            SavePlayerAttributes();
            SaveInventoryItems();
            SaveCollectables();
            SaveChests();
            SaveMissions();

            // Pretty-printed JSON, which is also what the log line below prints.
            string dataToSave = JsonUtility.ToJson(gameData, true);
            PlayerPrefs.SetString(DATA_KEY, dataToSave);

            // uiQuests, moneyHandler and timeOfDayHandler are used without null checks, so all
            // three must be assigned before saving.
            uiQuests.ShowQuestMessage("Juego Guardado", 2);
            Debug.Log("Data Saved: " + dataToSave);
        }

        private void SavePlayerAttributes()
        {
            gameData.money = moneyHandler.CoinsQuantity;
            gameData.timeElapsed = timeOfDayHandler.ElapsedTime;
            // Health and attack level are written only if LoadPlayerFeatures found those
            // components; otherwise the GameData defaults are saved.
            if (playerHealth != null)
            {
                gameData.health = playerHealth.CurrentHealth;
            }
            if (characterBattle != null)
            {
                gameData.attackLevel = characterBattle.DamageLevel;
            }
        }

        private void SaveInventoryItems()
        {
            foreach (InventoryItem item in inventory.Content)
            {
                // Empty slots and zero quantities are left out, so only real stacks reach
                // obtainedItems.
                if (item != null && item.Quantity > 0)
                {
                    gameData.obtainedItems.Add(new ItemObtained(item.ItemID, item.Quantity));
                }
            }
        }

        private void SaveCollectables()
        {
            List<PickableItem> pickableItems = ResolveComponentsFromParent<PickableItem>(pickableItemsParent, nameof(pickableItemsParent));

            foreach (PickableItem pickableItem in pickableItems)
            {
                // Every pickable item in scope is recorded, picked or not, keyed by its GameObject
                // name.
                ItemPicked itemPicked = new ItemPicked();
                itemPicked.name = pickableItem.name;
                itemPicked.picked = pickableItem.IsPicked;
                gameData.pickedItems.Add(itemPicked);
            }
        }

        private void SaveChests()
        {
            List<Chest> chests = ResolveComponentsFromParent<Chest>(chestsParent, nameof(chestsParent));

            foreach (Chest chest in chests)
            {
                ChestStoredData storedChest = new ChestStoredData();
                storedChest.name = chest.name;
                storedChest.isOpened = chest.IsUsed;
                gameData.chests.Add(storedChest);
            }
        }

        private void SaveMissions()
        {
            if (missionsManager == null)
            {
                return;
            }

            // NPC states are appended to the npcs list of the data returned here, so that list
            // must not be null.
            gameData.missionsData = missionsManager.GetMissionsData();

            List<NPC> npcs = ResolveComponentsFromParent<NPC>(npcsParent, nameof(npcsParent));
            foreach (NPC npc in npcs)
            {
                NPCStoredData npcData = npc.GetNPCState();
                gameData.missionsData.npcs.Add(npcData);
            }
        }
    }
}
