using System.Collections.Generic;
using System.IO;
using GallaTix.FuryCash.Handlers;
using MoreMountains.InventoryEngine;
using MoreMountains.Tools;
using MoreMountains.TopDownEngine;
using PixelCrushers;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

namespace Game.Tests
{
    /// <summary>Job 5, the local side: the bed (or the Save event) writes the savers' state per user; Load restores it.</summary>
    public class SaveLoadTests : GameTest
    {
        private const string Email = "ana@example.com";

        private Character _player;
        private Transform _merchant;
        private GameObject _barrier;
        private GameObject _gem;
        private PickableItem _apple1;
        private PickableItem _apple2;
        private TimeOfDayHandler _clock;
        private BedController _bed;
        private SaveSlotSelector _slots;
        private SaveDataManager _saves;
        private Image _localIcon;

        private string SaveFile => Path.Combine(DataPath, "MMData", Email, "PersistenceManager_MMPersistence.persistence");

        /// <summary>A level as the scene holds it: persistence manager, player, savers with their scene guids, clock, bed, icons.</summary>
        private void BuildLevel()
        {
            Engine.Build(() =>
            {
                var login = Engine.CreateAsset<LoginDataSO>(l => l.userEmail = Email);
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
                picker.Item = Engine.CreateAsset<InventoryItem>(i => { i.ItemID = "Gem"; i.ItemName = "Gema"; i.TargetInventoryName = "KoalaMainInventory"; i.MaximumStack = 5; });
                Engine.SetField(picker, "_guid", "level-gem");

                _merchant = Saver<NPCPositionSaver>("Merchant", "npc-merchant").transform;
                _barrier = new GameObject("Barrier");
                Engine.SetField(Saver<ElementActiveStateSaver>("Barriers", "barriers"), "elementsToSaveState", new[] { _barrier.transform });
                var apples = Saver<PickableItemsStateSaver>("Apples", "apples");
                _apple1 = Child<PickableItem>(apples.gameObject, "Apple1");
                _apple2 = Child<PickableItem>(apples.gameObject, "Apple2");

                _clock = new GameObject("TimeOfDayHandler").AddComponent<TimeOfDayHandler>();
                Engine.SetField(_clock, "initialTime", 600);
                Engine.SetField(_clock, "persistent", true);

                var slot = Engine.CreateAsset<SaveSlotSelectorSO>();
                _slots = new GameObject("SlotSelector").AddComponent<SaveSlotSelector>();
                Engine.SetField(_slots, "_slotSelected", slot);
                _bed = new GameObject("Bed").AddComponent<BedController>();
                Engine.SetField(_bed, "timeOfDayHandler", _clock);
                Engine.SetField(_bed, "saveSystemMethods", new GameObject("SaveSystem").AddComponent<SaveSystemMethods>());
                Engine.SetField(_bed, "slotSelectorSO", slot);

                var cloudView = new GameObject("CloudIcon").AddComponent<Image>().gameObject.AddComponent<StorageIconView>();
                _localIcon = new GameObject("LocalIcon").AddComponent<Image>();
                var icons = new GameObject("StorageIcons").AddComponent<StorageIconsController>();
                Engine.SetField(icons, "cloudView", cloudView);
                Engine.SetField(icons, "localView", _localIcon.gameObject.AddComponent<StorageIconView>());

                _saves = new GameObject("SaveDataManager").AddComponent<SaveDataManager>();
                Engine.SetField(_saves, "saveGameEventReference", Engine.CreateAsset<SaveDataEventsSO>(e => e.eventName = "Save"));
                Engine.SetField(_saves, "loadGameEventReference", Engine.CreateAsset<SaveDataEventsSO>(e => e.eventName = "Load"));
            });
            Engine.Step();
        }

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
            Engine.Send(_apple1.gameObject, "OnTriggerEnter2D", playerCollider);
            Engine.Send(_gem, "OnTriggerEnter2D", playerCollider);
            Assert.Contains("level-gem", File.ReadAllText(SaveFile));

            _slots.SetSlot(2);
            _bed.SetSleep();

            Assert.Equal(600f + 12 * 60f, _clock.ElapsedTime);
            Assert.True(_localIcon.enabled);
            Assert.True(_slots.GameSaved);
            Assert.True(PlayerPrefs.HasKey("Save2"));
            string saved = File.ReadAllText(SaveFile);
            foreach (var guid in new[] { "PlayerPosition", "npc-merchant", "barriers", "apples", "level-gem" })
            {
                Assert.Contains(guid, saved);
            }

            Restart();
            BuildLevel();
            Assert.True(_barrier.activeSelf);
            _saves.LoadGame();
            Engine.RunFrames(3);

            Assert.Equal(new Vector3(12f, -3f, 0f), _player.transform.position);
            Assert.Equal(new Vector3(4f, 4f, 0f), _merchant.position);
            Assert.False(_barrier.activeSelf);
            Assert.True(_apple1.IsPicked);
            Assert.False(_apple1.gameObject.activeSelf);
            Assert.True(_apple2.gameObject.activeSelf);
            Assert.False(_gem.activeSelf);
            Assert.Equal(600f + 12 * 60f, _clock.ElapsedTime);
            Assert.Empty(Engine.Exceptions);
        }
    }
}
