/*
 * Exercises the teleport flow on scenes built in code with the GameTest Engine helpers: waypoints
 * that open a menu, menu buttons that move the player, unlock state saved and loaded by
 * TeleportManager and TrainManager, and a key zone with an exit that requires an item. Each test
 * builds its scene inside Engine.Build and steps one frame so components start. It then drives the
 * scene with InputManager presses, trigger messages and clicks, and advances time with Step,
 * RunFrames and RunSeconds. After Restart the assets are recreated, so the state under test comes
 * back only through the saved string or the Save and Load game events.
 */
using System.Collections.Generic;
using GallaTix.FuryCash.Gameplay;
using MoreMountains.InventoryEngine;
using MoreMountains.Tools;
using MoreMountains.TopDownEngine;
using TMPro;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

namespace Game.Tests
{
    /// <summary>
    /// The fields hold what BuildLevel creates so the test body and the waypoint listeners can
    /// reach it; they are reassigned on each BuildLevel call, including the one after Restart.
    /// </summary>
    public class TeleportTests : GameTest
    {
        private Character _player;
        private TeleportManager _manager;
        private TeleportSettingsSO _settings;
        private GameObject _village;
        private GameObject _canvas;
        /// <summary>
        /// Keys are name assets, so after Restart the new assets add new entries next to the old
        /// ones rather than replacing them.
        /// </summary>
        private readonly Dictionary<TeleportNameSO, GameObject> _buttons = new Dictionary<TeleportNameSO, GameObject>();

        /// <summary>
        /// Each call makes a new asset, so two calls with "Village" give distinct objects; the
        /// dictionary and Assert.Same go by the asset reference, not the text.
        /// </summary>
        private TeleportNameSO Name(string name) => Engine.CreateAsset<TeleportNameSO>(n => n.teleportName = name);

        private TeleportSettingsSO Settings(TeleportNameSO village, TeleportNameSO mine, bool mineOpen) =>
            Engine.CreateAsset<TeleportSettingsSO>(s =>
            {
                s.fadeID = 3;
                // Entry order matters: the tests read teleportData[0] as the village and [1] as
                // the mine. The village's isActived is left at false, so it always starts locked,
                // and only the mine follows mineOpen.
                s.teleportData = new List<TeleportData>
                {
                    new TeleportData { teleportID = 1, teleportName = village },
                    new TeleportData { teleportID = 2, teleportName = mine, isActived = mineOpen },
                };
            });

        /// <summary>
        /// _settings must be assigned before this is called, because the build writes it into the
        /// manager; the Step after the build gives the components their first frame before any
        /// interaction.
        /// </summary>
        private void BuildLevel(TeleportNameSO village, TeleportNameSO mine)
        {
            Engine.Build(() =>
            {
                new GameObject("InputManager").AddComponent<InputManager>();
                var playerGo = new GameObject("Player");
                playerGo.AddComponent<BoxCollider2D>();
                _player = playerGo.AddComponent<Character>();
                _player.CharacterType = Character.CharacterTypes.Player;
                new GameObject("LevelManager").AddComponent<LevelManager>();
                _manager = new GameObject("TeleportManager").AddComponent<TeleportManager>();
                // Private serialized fields are written by reflection, as the inspector would wire
                // them.
                Engine.SetField(_manager, "settings", _settings);

                var points = new GameObject("TeleportPoints");
                // Only the village object is kept; the mine waypoint is found later by its
                // GameObject name "Mine", which Waypoint takes from the teleport name.
                _village = Waypoint(points, village, Vector3.zero);
                // (50, 10, 0) is where the player is expected to land when the mine button is
                // picked.
                Waypoint(points, mine, new Vector3(50f, 10f, 0f));

                var ui = new GameObject("TeleportUI");
                var view = ui.AddComponent<TeleporterUIView>();
                ui.AddComponent<TeleporterUIController>();
                _canvas = new GameObject("Canvas");
                // The canvas sits under the UI object, and the tests read its activeSelf to tell
                // whether the menu is open.
                _canvas.transform.SetParent(ui.transform);
                Engine.SetField(view, "teleportCanvas", _canvas.transform);
                Engine.SetField(view, "closeTeleportFrame", new GameObject("Close").AddComponent<Button>());
                foreach (var name in new[] { village, mine })
                {
                    var button = new GameObject(name.teleportName + "Button");
                    button.transform.SetParent(_canvas.transform);
                    button.AddComponent<Image>();
                    button.AddComponent<Button>();
                    var teleportButton = button.AddComponent<TeleportButton>();
                    // Each button is tied to its waypoint by the same name asset used in the
                    // settings and in Waypoint.
                    Engine.SetField(teleportButton, "teleportReference", name);
                    Engine.SetField(teleportButton, "teleportNameText", new GameObject("Label").AddComponent<TextMeshProUGUI>());
                    _buttons[name] = button;
                }
            });
            Engine.Step();
        }

        // A waypoint, wired as in the levels: using it unlocks it and opens the teleport menu from it.
        private GameObject Waypoint(GameObject parent, TeleportNameSO name, Vector3 position)
        {
            var go = new GameObject(name.teleportName);
            go.transform.SetParent(parent.transform);
            go.transform.position = position;
            var teleporter = go.AddComponent<TeleporterOnLevelsExtended>();
            Engine.SetField(teleporter, "teleportReference", name);
            // The listener records the waypoint the menu is opened from before raising
            // "TeleportEntered", the event the UI is expected to answer by opening the menu.
            teleporter.OnActivation.AddListener(() =>
            {
                _manager.SetCurrentTeleport(teleporter);
                _manager.SetActiveTeleport(name);
                MMGameEvent.Trigger("TeleportEntered");
            });
            return go;
        }

        [Fact]
        public void PickingAnUnlockedWaypointMovesThePlayerAndTheUnlockIsSaved()
        {
            TeleportNameSO village = Name("Village"), mine = Name("Mine");
            _settings = Settings(village, mine, true);
            BuildLevel(village, mine);
            // The village is locked at this point, so its button is expected hidden.
            Assert.False(_buttons[village].activeSelf);

            // A trigger entry followed by an interact press is what activates the waypoint; the
            // Step lets the press be read.
            Engine.Send(_village, "OnTriggerEnter2D", _player.GetComponent<BoxCollider2D>());
            InputManager.Instance.InteractButton.TriggerButtonDown();
            Engine.Step();
            Assert.True(_canvas.activeSelf);
            Assert.True(_buttons[village].activeSelf && _buttons[mine].activeSelf);
            // While the menu is open, the player is expected to be frozen.
            Assert.True(_player.ConditionState.CurrentState == CharacterStates.CharacterConditions.Frozen);

            // The click closes the menu at once, but the move only shows after time runs, hence
            // the 1.5 seconds before the position check.
            Assert.True(Engine.Click(_buttons[mine]));
            Assert.False(_canvas.activeSelf);
            Engine.RunSeconds(1.5f);

            Assert.Equal(new Vector3(50f, 10f, 0f), _player.transform.position);
            Assert.False(_canvas.activeSelf);
            Assert.True(_player.ConditionState.CurrentState != CharacterStates.CharacterConditions.Frozen);

            // Back at the village, using it again opens the menu without moving the player.
            _player.transform.position = Vector3.zero;
            Engine.Send(_village, "OnTriggerEnter2D", _player.GetComponent<BoxCollider2D>());
            InputManager.Instance.InteractButton.TriggerButtonDown();
            Engine.Step();
            Assert.True(_canvas.activeSelf);
            Assert.Equal(Vector3.zero, _player.transform.position);
            Assert.True(Engine.Click(_buttons[mine]));
            Engine.RunSeconds(1.5f);
            Assert.Equal(new Vector3(50f, 10f, 0f), _player.transform.position);
            // OnSave returns the unlock state as a string that survives Restart.
            string saved = _manager.OnSave();
            Assert.Empty(Engine.Exceptions);

            // Next session: fresh assets with nothing unlocked, then the saved state is loaded.
            Restart();
            village = Name("Village");
            mine = Name("Mine");
            // The new settings have both stations locked, so anything found unlocked afterwards
            // comes from OnLoad.
            _settings = Settings(village, mine, false);
            BuildLevel(village, mine);
            _manager.OnLoad(saved);
            // Both flags are true only if the load restored the mine (open from the start) and the
            // village (unlocked by its first use) onto the new assets.
            Assert.True(_settings.teleportData[0].isActived && _settings.teleportData[1].isActived);

            // A waypoint picked that is not in this level gives the control back.
            Object.Destroy(GameObject.Find("Mine"));
            Engine.Send(_village, "OnTriggerEnter2D", _player.GetComponent<BoxCollider2D>());
            InputManager.Instance.InteractButton.TriggerButtonDown();
            Engine.Step();
            Assert.True(Engine.Click(_buttons[mine]));
            Engine.RunSeconds(1.5f);
            // Even with no destination found, the player must not be left frozen.
            Assert.NotEqual(CharacterStates.CharacterConditions.Frozen, _player.ConditionState.CurrentState);
        }
    
        [Fact]
        public void TrainStationUnlockIsSavedAndLoadedOntoTheSameStations()
        {
            // persistent is set so the manager takes part in the "Save" and "Load" game events
            // raised below.
            TrainManager Build(TeleportSettingsSO settings)
            {
                TrainManager train = null;
                Engine.Build(() =>
                {
                    train = new GameObject("TrainManager").AddComponent<TrainManager>();
                    Engine.SetField(train, "settings", settings);
                    Engine.SetField(train, "persistent", true);
                });
                return train;
            }

            var first = Settings(Name("Village"), Name("Mine"), false);
            // ID 2 is the mine, so only the mine of the first session's assets is unlocked before
            // saving.
            Build(first).SetCurrentTeleport(2);
            MMGameEvent.Trigger("Save");

            // The second session's assets start with both stations locked.
            Restart();
            TeleportNameSO village = Name("Village"), mine = Name("Mine");
            var settings = Settings(village, mine, false);
            Build(settings);
            MMGameEvent.Trigger("Load");

            // Loading must set the flags on the existing entries: the count stays 2, the name
            // references stay the new assets, and only the mine (ID 2) turns true.
            Assert.Equal(2, settings.teleportData.Count);
            Assert.Same(village, settings.teleportData[0].teleportName);
            Assert.Same(mine, settings.teleportData[1].teleportName);
            Assert.False(settings.teleportData[0].isActived);
            Assert.True(settings.teleportData[1].isActived);
            Assert.Empty(Engine.Exceptions);
        }

        [Fact]
        public void KeyOpensTheZoneOnceAndTheExitNeedsTheItemToLoadTheNextLevel()
        {
            // The key targets the inventory named "KeyInventory", is usable and stacks to one; the
            // pass is not usable.
            var key = Engine.CreateAsset<BaseItem>(i => { i.ItemID = "GateKey"; i.TargetInventoryName = "KeyInventory"; i.Usable = true; i.MaximumStack = 1; });
            var pass = Engine.CreateAsset<BaseItem>(i => { i.ItemID = "Pass"; i.TargetInventoryName = "KeyInventory"; i.MaximumStack = 1; });
            Inventory keys = null;
            GameObject gate = null, zone = null;
            LevelFinisher exit = null;
            Engine.Build(() =>
            {
                new GameObject("InputManager").AddComponent<InputManager>();
                var playerGo = new GameObject("Player");
                playerGo.AddComponent<BoxCollider2D>();
                _player = playerGo.AddComponent<Character>();
                _player.CharacterType = Character.CharacterTypes.Player;
                _player.PlayerID = "Player1";
                new GameObject("LevelManager").AddComponent<LevelManager>();
                keys = new GameObject("KeyInventory").AddComponent<Inventory>();
                // Two empty slots; Persistent is off so the inventory keeps to what the test adds.
                keys.Persistent = false;
                keys.Content = new InventoryItem[2];
                gate = new GameObject("Gate");
                zone = new GameObject("GateZone");
                var lockZone = zone.AddComponent<KeyOperatedZoneExtended>();
                lockZone.KeyID = "GateKey";
                lockZone.inventoryToLook = "KeyInventory";
                // Hiding the gate is the visible result of the zone accepting the key.
                lockZone.KeyAction.AddListener(() => gate.SetActive(false));
                var exitGo = new GameObject("Exit");
                exitGo.AddComponent<BoxCollider2D>();
                exitGo.AddComponent<GoToLevelEntryPoint>().LevelName = "Level2";
                exit = exitGo.AddComponent<LevelFinisher>();
                // The exit checks for the pass item before it loads "Level2", the name given to
                // GoToLevelEntryPoint.
                Engine.SetField(exit, "itemToValidate", pass);
            });
            Engine.Step();

            void Interact()
            {
                InputManager.Instance.InteractButton.TriggerButtonDown();
                Engine.Step();
            }

            // Without the key, entering the zone and interacting leaves the gate active.
            Engine.Send(zone, "OnTriggerEnter2D", _player.GetComponent<BoxCollider2D>());
            Interact();
            Assert.True(gate.activeSelf);
            keys.AddItem(key, 1);
            Engine.RunFrames(2);
            Interact();
            Assert.False(gate.activeSelf);
            // Opening the zone uses up the key, leaving a quantity of zero.
            Assert.Equal(0, keys.GetQuantity("GateKey"));

            // Interacting without the pass must not add "Level2" to the scene load requests the
            // engine records.
            exit.Interact();
            Engine.RunFrames(3);
            Assert.DoesNotContain("Level2", Engine.SceneLoadRequests);
            keys.AddItem(pass, 1);
            exit.Interact();
            Engine.RunFrames(3);
            Assert.Contains("Level2", Engine.SceneLoadRequests);
            Assert.Empty(Engine.Exceptions);
        }
}
}
