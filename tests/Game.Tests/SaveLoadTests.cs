/*
 * Runs the game's save paths against levels built in code. BuildLevel assembles a persistence
 * manager holding a login email, a player with a position saver and an inventory, savers given
 * fixed guids, a clock, a bed sharing a slot asset with the slot selector, storage icons, and a
 * SaveDataManager bound to Save and Load event assets. Calling it again after Restart gives a
 * fresh scene whose earlier state can come only from what was written. The facts cover per-user
 * sleep and load, coalesced autosaves, wiping data, the PlayerPrefs-based LocalStorageHandler, and
 * choosing between cloud and local saves at sign-in through a server from ServerApp.Start.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Reflection;
using System.Text.Json.Nodes;
using GallaTix.FuryCash.Gameplay;
using GallaTix.FuryCash.Handlers;
using GallaTix.FuryCash.UI;
using MoreMountains.InventoryEngine;
using MoreMountains.Tools;
using MoreMountains.TopDownEngine;
using PixelCrushers;
using Server;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

namespace Game.Tests
{
    /// <summary>The local side of saving: the bed (or the Save event) writes the savers' state per user; Load restores it.</summary>
    public class SaveLoadTests : GameTest
    {
        /// <summary>
        /// The email names the user's save folder and is the suffix of the GameData PlayerPrefs
        /// key, so every fact reads and writes under it.
        /// </summary>
        private const string Email = "ana@example.com";

        private Character _player;
        private Transform _merchant;
        private GameObject _barrier;
        private GameObject _gem;
        private DungeonDoor _door;
        private PickableItem _apple1;
        private PickableItem _apple2;
        private TimeOfDayHandler _clock;
        private BedController _bed;
        private SaveSlotSelector _slots;
        private SaveDataManager _saves;
        private Image _localIcon;

        /// <summary>
        /// This is the per-user persistence file. The end of the first fact swaps the email in this
        /// path to read a second user's folder.
        /// </summary>
        private string SaveFile => Path.Combine(DataPath, "MMData", Email, "PersistenceManager_MMPersistence.persistence");

        /// <summary>A level as the scene holds it: persistence manager, player, savers with their scene guids, clock, bed, icons.</summary>
        private void BuildLevel()
        {
            Engine.Build(() =>
            {
                var login = Engine.CreateAsset<LoginDataSO>(l => l.userEmail = Email);
                // The login asset carries the email whose folder SaveFile points at. The
                // second-user check later changes the email on this same asset.
                new GameObject("PersistenceManager").AddComponent<MMPersistanceManagerExtended>().loginDataSO = login;
                new GameObject("LevelManager").AddComponent<LevelManager>();

                var playerGo = new GameObject("Player") { tag = "Player" };
                playerGo.AddComponent<BoxCollider2D>();
                playerGo.AddComponent<Health>();
                _player = playerGo.AddComponent<Character>();
                _player.CharacterType = Character.CharacterTypes.Player;
                _player.PlayerID = "Player1";
                playerGo.AddComponent<PlayerPositionSaver>();
                var bag = new GameObject("KoalaMainInventory").AddComponent<Inventory>();
                bag.PlayerID = "Player1";
                bag.Content = new InventoryItem[4];
                bag.Persistent = false;

                _gem = new GameObject("Gem");
                var picker = _gem.AddComponent<PersistentItemPickerExtended>();
                // The gem's item targets the bag by its name, KoalaMainInventory. Its guid,
                // level-gem, is what the save file is searched for.
                picker.Item = Engine.CreateAsset<InventoryItem>(i => { i.ItemID = "Gem"; i.ItemName = "Gema"; i.TargetInventoryName = "KoalaMainInventory"; i.MaximumStack = 5; });
                Engine.SetField(picker, "_guid", "level-gem");

                _merchant = Saver<NPCPositionSaver>("Merchant", "npc-merchant").transform;
                _barrier = new GameObject("Barrier");
                Engine.SetField(Saver<ElementActiveStateSaver>("Barriers", "barriers"), "elementsToSaveState", new[] { _barrier.transform });
                _door = new GameObject("Door").AddComponent<DungeonDoor>();
                _door.OpenDoor = new GameObject("DoorOpen");
                _door.ClosedDoor = new GameObject("DoorClosed");
                var doorSaver = Saver<DoorElementActiveStateSaver>("DoorState", "door");
                // The door saver watches the closed-door object and holds the door itself; after
                // loading, the door is expected to be Open.
                Engine.SetField(doorSaver, "elementsToSaveState", new[] { _door.ClosedDoor.transform });
                Engine.SetField(doorSaver, "dungeonDoor", _door);
                var apples = Saver<PickableItemsStateSaver>("Apples", "apples");
                _apple1 = Child<PickableItem>(apples.gameObject, "Apple1");
                // The apples saver has two PickableItem children. The first is picked before
                // saving and the second never is, so loading has to tell them apart.
                _apple2 = Child<PickableItem>(apples.gameObject, "Apple2");

                _clock = new GameObject("TimeOfDayHandler").AddComponent<TimeOfDayHandler>();
                Engine.SetField(_clock, "initialTime", 1200);
                // The clock is marked persistent. The first fact expects an ElapsedTime of 8 * 60
                // after sleeping and again after loading.
                Engine.SetField(_clock, "persistent", true);

                var slot = Engine.CreateAsset<SaveSlotSelectorSO>();
                _slots = new GameObject("SlotSelector").AddComponent<SaveSlotSelector>();
                Engine.SetField(_slots, "_slotSelected", slot);
                _bed = new GameObject("Bed").AddComponent<BedController>();
                Engine.SetField(_bed, "timeOfDayHandler", _clock);
                Engine.SetField(_bed, "saveSystemMethods", new GameObject("SaveSystem").AddComponent<SaveSystemMethods>());
                // The selector and the bed hold the same SaveSlotSelectorSO, so the slot chosen
                // with SetSlot(2) shows up as a Save2 PlayerPrefs key after sleeping.
                Engine.SetField(_bed, "slotSelectorSO", slot);

                var cloudView = new GameObject("CloudIcon").AddComponent<Image>().gameObject.AddComponent<StorageIconView>();
                _localIcon = new GameObject("LocalIcon").AddComponent<Image>();
                var icons = new GameObject("StorageIcons").AddComponent<StorageIconsController>();
                Engine.SetField(icons, "cloudView", cloudView);
                Engine.SetField(icons, "localView", _localIcon.gameObject.AddComponent<StorageIconView>());

                _saves = new GameObject("SaveDataManager").AddComponent<SaveDataManager>();
                Engine.SetField(_saves, "saveGameEventReference", Engine.CreateAsset<SaveDataEventsSO>(e => e.eventName = "Save"));
                // SaveCounter, in the autosave fact, filters on these event names.
                Engine.SetField(_saves, "loadGameEventReference", Engine.CreateAsset<SaveDataEventsSO>(e => e.eventName = "Load"));
            });
            Engine.Step();
        }

        /// <summary>
        /// Gives a saver a fixed guid through its private _guid field. The keys in the save file
        /// are then known in advance and match between a level and its rebuild after Restart.
        /// </summary>
        private static T Saver<T>(string name, string guid) where T : MMPersistentBase
        {
            var saver = new GameObject(name).AddComponent<T>();
            Engine.SetField(saver, "_guid", guid);
            return saver;
        }

        private static T Child<T>(GameObject parent, string name) where T : Component
        {
            var child = new GameObject(name);
            child.transform.SetParent(parent.transform);
            return child.AddComponent<T>();
        }

        [Fact]
        public void SleepingSavesTheLevelPerUserAndLoadRestoresIt()
        {
            BuildLevel();
            var playerCollider = _player.GetComponent<BoxCollider2D>();
            _player.transform.position = new Vector3(12f, -3f, 0f);
            _merchant.position = new Vector3(4f, 4f, 0f);
            _barrier.SetActive(false);
            _door.ToggleDoor();
            Engine.Send(_apple1.gameObject, "OnTriggerEnter2D", playerCollider);
            Engine.Send(_gem, "OnTriggerEnter2D", playerCollider);
            // Picking the gem writes the file at once, before any sleep.
            Assert.Contains("level-gem", File.ReadAllText(SaveFile));

            _slots.SetSlot(2);
            _bed.SetSleep();

            Assert.Equal(8 * 60f, _clock.ElapsedTime);
            Assert.True(_localIcon.enabled);
            Assert.True(_slots.GameSaved);
            Assert.True(PlayerPrefs.HasKey("Save2"));
            string saved = File.ReadAllText(SaveFile);
            // PlayerPosition is the only key here that is not set through Saver.
            foreach (var guid in new[] { "PlayerPosition", "npc-merchant", "barriers", "door", "apples", "level-gem" })
            {
                Assert.Contains(guid, saved);
            }

            Restart();
            BuildLevel();
            // A freshly built barrier is active, so the inactive state seen after loading can only
            // come from the file.
            Assert.True(_barrier.activeSelf);
            _saves.LoadGame();
            Engine.RunFrames(3);

            Assert.Equal(new Vector3(12f, -3f, 0f), _player.transform.position);
            Assert.Equal(new Vector3(4f, 4f, 0f), _merchant.position);
            Assert.False(_barrier.activeSelf);
            Assert.Equal(DungeonDoor.DoorStates.Open, _door.CurrentState);
            Assert.True(_apple1.IsPicked);
            Assert.False(_apple1.gameObject.activeSelf);
            // The untouched apple stays active, so the picked state is kept per item.
            Assert.True(_apple2.gameObject.activeSelf);
            Assert.False(_gem.activeSelf);
            Assert.Equal(8 * 60f, _clock.ElapsedTime);

            // Another user signs in: saving an object keeps the first user's data out of the new folder.
            var persistence = UnityEngine.Object.FindObjectOfType<MMPersistanceManagerExtended>();
            persistence.loginDataSO.userEmail = "bea@example.com";
            _saves.LoadGame();
            persistence.SavePersistentObject(_merchant.GetComponent<NPCPositionSaver>());
            Assert.DoesNotContain("level-gem", File.ReadAllText(SaveFile.Replace(Email, "bea@example.com")));
            Assert.Empty(Engine.Exceptions);
        }
        /// <summary>
        /// Listens to MMGameEvent and counts only events named Save, which is how the autosave fact
        /// sees when a save actually runs.
        /// </summary>
        private sealed class SaveCounter : MMEventListener<MMGameEvent>
        {
            public int Saves;

            public void OnMMEvent(MMGameEvent e) => Saves += e.EventName == "Save" ? 1 : 0;
        }

        [Fact]
        public void AutosaveRequestsCoalesceAndOneArrivingDuringAnUploadRunsAfterIt()
        {
            BuildLevel();
            var counter = new SaveCounter();
            counter.MMEventStartListening<MMGameEvent>();
            int uploads = 0;
            Action upload = () => uploads++;
            try
            {
                // Three requests arrive: one at 0, one at 0.5 s and another straight after. There
                // is no save by 1.3 s and one by 1.8 s, so the three requests become a single save
                // landing 0.8 to 1.3 s after the last one.
                BedController.SetAutoSave();
                Engine.RunSeconds(0.5f);
                BedController.SetAutoSave();
                BedController.SetAutoSave();
                Engine.RunSeconds(0.8f);
                Assert.Equal(0, counter.Saves);
                Engine.RunSeconds(0.5f);
                Assert.Equal(1, counter.Saves);
                // IsSaving stays true once that save has run.
                Assert.True(GameDataSaveLoaderController.IsSaving);

                // A request made while IsSaving is true waits. There is no second save within 2 s,
                // but one arrives within 1.5 s of the cloud callback reporting false.
                BedController.SetAutoSave();
                Engine.RunSeconds(2f);
                Assert.Equal(1, counter.Saves);
                GameDataSaveLoaderController.OnGameSavedInCloud?.Invoke(false);
                Engine.RunSeconds(1.5f);
                Assert.Equal(2, counter.Saves);

                // A bed turned off while its upload waits a frame still uploads, and saving goes on.
                GameDataSaveLoaderController.OnGameSavedInCloud?.Invoke(true);
                // The upload delegate counts invocations of SaveGameInCloud. It is removed in
                // finally because the static event outlives this test.
                GameDataSaveLoaderController.SaveGameInCloud += upload;
                BedController.SetAutoSave();
                Assert.True(Engine.RunUntil(() => counter.Saves == 3));
                _bed.gameObject.SetActive(false);
                GameDataSaveLoaderController.IsSaving = false; // the controller's answer, unheard by the bed
                GameDataSaveLoaderController.OnGameSavedInCloud?.Invoke(true);
                Assert.Equal(1, uploads);
                // Re-enabled, the bed handles a new request as before, which gives the fourth
                // save.
                _bed.gameObject.SetActive(true);
                BedController.SetAutoSave();
                Engine.RunSeconds(1.5f);
                Assert.Equal(4, counter.Saves);
            }
            finally
            {
                // The static event and the listener are undone even when an assert fails, so later
                // tests start without them.
                GameDataSaveLoaderController.SaveGameInCloud -= upload;
                counter.MMEventStopListening<MMGameEvent>();
            }
        }

        [Fact]
        public void WipingSaveDataRemovesPrefsAndTheUsersSaveFolder()
        {
            BuildLevel();
            _merchant.position = new Vector3(4f, 4f, 0f);
            _saves.SaveGame();
            Assert.True(File.Exists(SaveFile));
            // A GameData entry for the user is written so the wipe can be seen removing it.
            PlayerPrefs.SetString("GameData" + Email, "{}");

            var tools = new GameObject("TestButtons").AddComponent<TestButtons>();
            // PressForDeleteUsersPrefs is non-public, so it is looked up and invoked by
            // reflection.
            typeof(TestButtons).GetMethod("PressForDeleteUsersPrefs", BindingFlags.NonPublic | BindingFlags.Instance).Invoke(tools, null);
            Assert.False(File.Exists(SaveFile));
            Assert.False(PlayerPrefs.HasKey("GameData" + Email));

            Restart();
            BuildLevel();
            _saves.LoadGame();
            Engine.Step();
            // After the wipe and a rebuild, loading leaves the merchant at the origin instead of
            // at (4, 4, 0).
            Assert.Equal(Vector3.zero, _merchant.position);

            PlayerPrefs.SetString("UserEmail", Email);
            // DeleteSaveData acts as soon as it is built: the UserEmail key is gone and the
            // component has already removed itself.
            Engine.Build(() => new GameObject("Wipe").AddComponent<DeleteSaveData>());
            Assert.False(PlayerPrefs.HasKey("UserEmail"));
            Assert.Null(GameObject.Find("Wipe").GetComponent<DeleteSaveData>());
            Assert.Empty(Engine.Exceptions);
        }

        [Fact]
        public void TheLocalStorageHandlerKeepsItemsPickupsAndAttackInPrefs()
        {
            Inventory bag = null;
            CharacterBattle battle = null;
            PickableItem apple = null;
            Text message = null;
            // Builds a WalletLevel plus an inventory, pickups, quest UI and a LocalStorageHandler
            // wired by reflection, then runs two frames. bag, apple and message are reassigned on
            // each call; battle is reassigned only when armed is true.
            LocalStorageHandler BuildLegacyLevel(bool armed = true)
            {
                LocalStorageHandler storage = null;
                Engine.Build(() =>
                {
                    var level = WalletLevel.Build();
                    level.Player.gameObject.AddComponent<Health>();
                    if (armed)
                    {
                        battle = level.Player.gameObject.AddComponent<CharacterBattle>();
                        Engine.SetField(battle, "damageCollider", new GameObject("Hit").AddComponent<PhysicsEventSensor2D>());
                        Engine.SetField(battle, "objectInteractableCollider", new GameObject("Reach").AddComponent<PhysicsEventSensor2D>());
                    }
                    bag = new GameObject("KoalaMainInventory").AddComponent<Inventory>();
                    bag.PlayerID = "Player1";
                    bag.Content = new InventoryItem[4];
                    bag.Persistent = false;
                    var sword = Engine.CreateAsset<InventoryItem>(i => { i.ItemID = "Sword"; i.TargetInventoryName = "KoalaMainInventory"; });
                    var pickups = new GameObject("Pickups");
                    apple = Child<PickableItem>(pickups, "Apple1");
                    var quests = new GameObject("QuestsUI").AddComponent<UI_Quests>();
                    message = new GameObject("QuestText").AddComponent<Text>();
                    Engine.SetField(quests, "questText", message);
                    Engine.SetField(quests, "questsPanel", new GameObject("QuestPanel", typeof(RectTransform)).GetComponent<RectTransform>());
                    storage = new GameObject("LocalStorage").AddComponent<LocalStorageHandler>();
                    // availableItems holds the sword created in this build. The rebuilt level's
                    // quantity check looks it up by the ItemID Sword.
                    Engine.SetField(storage, "availableItems", new List<InventoryItem> { sword });
                    Engine.SetField(storage, "timeOfDayHandler", new GameObject("TimeOfDayHandler").AddComponent<TimeOfDayHandler>());
                    Engine.SetField(storage, "moneyHandler", level.Money);
                    Engine.SetField(storage, "inventory", bag);
                    Engine.SetField(storage, "uiQuests", quests);
                    Engine.SetField(storage, "pickableItemsParent", pickups.transform);
                });
                Engine.RunFrames(2);
                return storage;
            }

            var first = BuildLegacyLevel();
            // The battle starts at a damage level of 2 and is raised to 5 before saving, so the 5
            // seen after the rebuild comes from the save.
            Assert.Equal(2f, battle.DamageLevel);
            bag.AddItem(Engine.GetField<List<InventoryItem>>(first, "availableItems")[0], 1);
            battle.ChangeDamageDoneByWeapon(5f);
            apple.SetPicked();
            first.SaveAllGame();
            // The quest text shows this message once SaveAllGame has finished.
            Assert.Equal("Juego Guardado", message.text);

            Restart();
            // The rebuild reads what the first level wrote: one sword, a damage level of 5, and
            // the apple picked.
            BuildLegacyLevel();
            Assert.Equal(1, bag.GetQuantity("Sword"));
            Assert.Equal(5f, battle.DamageLevel);
            Assert.True(apple.IsPicked);

            // A player without CharacterBattle still gets its game saved.
            Restart();
            BuildLegacyLevel(armed: false).SaveAllGame();
            Assert.Equal("Juego Guardado", message.text);
            Assert.Empty(Engine.Exceptions);
        }

        [Fact]
        public void AtSignInTheNewerOfTheCloudAndTheLocalSaveWins()
        {
            using RunningServer server = ServerApp.Start(0, Email + ":secret123");
            var account = server.State.FindAccount(Email);
            // The server has one account for the test email and password and holds a cloud save
            // stamped now. A local save one hour older should lose to it, and one an hour newer
            // should win.
            server.State.StoreSave(account, new JsonObject
            {
                ["save_id"] = "cloud-save",
                ["game_save"] = new JsonObject { ["dateTime"] = DateTime.Now.ToString("o"), ["genderId"] = 0 }
            });

            Assert.Equal("cloud-save", SignInWithLocalSave(server, "local-save", DateTime.Now.AddHours(-1)));
            // The winning save is also written back under the user's GameData prefs key.
            Assert.Contains("cloud-save", PlayerPrefs.GetString("GameData" + Email));

            Restart();
            Assert.Equal("local-save", SignInWithLocalSave(server, "local-save", DateTime.Now.AddHours(1)));
            Assert.Contains("local-save", PlayerPrefs.GetString("GameData" + Email));
            Assert.Empty(Engine.Exceptions);
        }

        /// <summary>Stores a local save of the given date, signs in on the Login scene and returns the save id the game took.</summary>
        private static string SignInWithLocalSave(RunningServer server, string saveId, DateTime date)
        {
            // The local save is serialized with JsonUtility under the GameData key. Its updated_at
            // and game_save.dateTime both carry the given date in round-trip "o" format, which is
            // what the comparison with the cloud date works on.
            var local = new LoadGameData { save_id = saveId, updated_at = date.ToString("o"), game_save = new GameDataSaver() };
            local.game_save.dateTime = local.updated_at;
            local.game_save.genderId = 0;
            PlayerPrefs.SetString("GameData" + Email, JsonUtility.ToJson(local));
            // Clearing the static login callback and the loader's runtime load state keeps a
            // previous sign-in in the same test from carrying over.
            ManagerLogin.OnLoginSuccess = null;
            GameDataSaveLoaderController.ResetRuntimeLoadState();

            var scene = LoginScene.Register();
            // The login scene's environment is pointed at the test server before the scene loads.
            scene.Environment.LocalServerUrl = server.BaseUrl;
            Engine.LoadSceneNow(LoginScene.SceneName);
            Engine.Step();
            Engine.TypeText(scene.Login.emailInputField, Email);
            Engine.TypeText(scene.Login.passwordInputField, "secret123");
            Engine.Click(scene.Login.loginButton.gameObject);
            // Waits, with a limit of 600, for the loader to report the game as loaded before
            // reading SaveId.
            Assert.True(Engine.RunUntil(() => GameDataSaveLoaderController.IsGameLoaded, 600));
            return GameDataSaveLoaderController.SaveId;
        }
    }
}
