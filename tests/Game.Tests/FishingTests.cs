/*
 * Plays the fishing minigame in a test engine. BuildLake sets up an input manager, a player on
 * layer 8, a four-slot inventory holding the rod, a fishing UI with a timer gauge, and a pond
 * whose ButtonActivated calls FishingPoint.StartFishing. The pond has a single wave whose length
 * each test picks. Interact sends the player's collider into the pond's trigger and presses
 * interact. The tests then tap keys and run time, asserting on caught fish, the player's frozen
 * state, whether the pond can be activated again and whether the panel shows.
 */
using System.Collections.Generic;
using MoreMountains.InventoryEngine;
using MoreMountains.TopDownEngine;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

namespace Game.Tests
{
    public class FishingTests : GameTest
    {
        private Inventory _inventory;
        private GameObject _player;
        private GameObject _point;
        private Image _gauge;
        private GameObject _panel;
        private FishingPointSettingsSO _settings;

        private void BuildLake(float waveTime)
        {
            // The rod stacks to 1 and the fish to 10, so a catch of 2 fits one slot.
            var rod = Engine.CreateAsset<InventoryItem>(i => { i.ItemID = "Rod"; i.TargetInventoryName = "MainInventory"; i.MaximumStack = 1; });
            var fish = Engine.CreateAsset<InventoryItem>(i => { i.ItemID = "Fish"; i.TargetInventoryName = "MainInventory"; i.MaximumStack = 10; });
            var keyA = Engine.CreateAsset<ButtonReferenceSO>(b => { b.buttonName = "A"; b.buttonKeyCode = KeyCode.A; });
            var keyS = Engine.CreateAsset<ButtonReferenceSO>(b => { b.buttonName = "S"; b.buttonKeyCode = KeyCode.S; });
            _settings = Engine.CreateAsset<FishingPointSettingsSO>(s =>
            {
                s.fishingRod = rod;
                s.givenItem = fish;
                s.itemQuantity = 2;
                // One wave: A then S, within sequenceTime seconds.
                s.fishingData = new List<FishingData>
                {
                    new FishingData { sequenceTime = waveTime, buttonReferences = new List<ButtonReferenceSO> { keyA, keyS } },
                };
            });
            // Bit 8 of the mask matches the player's layer 8 set below.
            var general = Engine.CreateAsset<FishingSettingsSO>(s => s.characterLayerMask = 1 << 8);
            Engine.Build(() =>
            {
                new GameObject("InputManager").AddComponent<InputManager>();
                _player = new GameObject("Player") { layer = 8 };
                var character = _player.AddComponent<Character>();
                character.CharacterType = Character.CharacterTypes.Player;
                character.PlayerID = "Player1";
                _player.AddComponent<BoxCollider2D>();
                new GameObject("LevelManager").AddComponent<LevelManager>();
                _inventory = new GameObject("MainInventory").AddComponent<Inventory>();
                _inventory.PlayerID = "Player1";
                _inventory.Persistent = false;
                // Four empty slots, enough for the rod and the fish.
                _inventory.Content = new InventoryItem[4];

                var ui = new GameObject("FishingUI");
                var panel = _panel = new GameObject("Panel");
                panel.transform.SetParent(ui.transform);
                var gaugeGo = new GameObject("Gauge");
                gaugeGo.transform.SetParent(panel.transform);
                _gauge = gaugeGo.AddComponent<Image>();
                var view = ui.AddComponent<FishingUIView>();
                Engine.SetField(view, "fishingPanel", panel);
                Engine.SetField(view, "timerGauge", gaugeGo.AddComponent<FishingTimerGauge>());
                ui.AddComponent<FishingUIController>();

                var points = new GameObject("FishingPoints");
                _point = new GameObject("Pond");
                _point.transform.SetParent(points.transform);
                var activator = _point.AddComponent<ButtonActivated>();
                var fishingPoint = _point.AddComponent<FishingPoint>();
                _point.AddComponent<FishingSequenceController>();
                _point.AddComponent<FishingHandler>();
                Engine.SetField(fishingPoint, "settings", _settings);
                // The activator is what calls StartFishing when interact is pressed inside the
                // trigger.
                activator.OnActivation.AddListener(fishingPoint.StartFishing);

                var manager = new GameObject("FishingManager").AddComponent<FishingManager>();
                Engine.SetField(manager, "settings", general);
            });
            Engine.Step();
            // The rod is added after the first frame, once the inventory has started.
            _inventory.AddItem(rod, 1);
        }

        /// <summary>
        /// Entering the trigger and then pressing interact makes the ButtonActivated fire, and the
        /// Step lets fishing start.
        /// </summary>
        private void Interact()
        {
            Engine.Send(_point, "OnTriggerEnter2D", _player.GetComponent<BoxCollider2D>());
            InputManager.Instance.InteractButton.TriggerButtonDown();
            Engine.Step();
        }

        [Fact]
        public void RightKeySequenceGivesTheFish()
        {
            BuildLake(10f);
            Interact();
            // While fishing, the player is frozen, the pond cannot be activated again and the
            // panel shows.
            Assert.True(_player.GetComponent<Character>().ConditionState.CurrentState == CharacterStates.CharacterConditions.Frozen);
            Assert.False(_point.GetComponent<ButtonActivated>().Activable);
            Assert.True(_panel.activeSelf);

            Engine.RunSeconds(3f);
            // The gauge shows the share of time left (about 7 of 10 s).
            Assert.InRange(_gauge.fillAmount, 0.6f, 0.75f);

            Engine.TapKey(KeyCode.A);
            Engine.TapKey(KeyCode.S);
            // The catch and the re-enabled pond are expected within 2.5 seconds of the right
            // sequence.
            Engine.RunSeconds(2.5f);

            Assert.Equal(2, _inventory.GetQuantity("Fish"));
            Assert.True(_point.GetComponent<ButtonActivated>().Activable);
            Engine.RunSeconds(2.5f);
            // 5 seconds after the catch, the panel is hidden and the player is no longer frozen.
            Assert.False(_panel.activeSelf);
            Assert.True(_player.GetComponent<Character>().ConditionState.CurrentState != CharacterStates.CharacterConditions.Frozen);
            Assert.Empty(Engine.Exceptions);
        }

        [Fact]
        public void TimeoutFailsWithoutFishAndWrongKeyDoesNotCount()
        {
            // 2-second waves make the second attempt time out within the 2.5 seconds run below.
            BuildLake(2f);
            // A successful attempt first: the timeout of the next one is still handled once.
            Interact();
            Engine.TapKey(KeyCode.A);
            Engine.TapKey(KeyCode.S);
            Engine.RunSeconds(5f);
            // The first catch gives 2 fish; the count must stay at 2 after the failed attempt.
            Assert.Equal(2, _inventory.GetQuantity("Fish"));

            Interact();
            // S before A is out of order, so it does not complete the wave.
            Engine.TapKey(KeyCode.S);
            Engine.TapKey(KeyCode.A);
            Engine.RunSeconds(2.5f);

            Assert.Equal(2, _inventory.GetQuantity("Fish"));
            Assert.True(_point.GetComponent<ButtonActivated>().Activable);
            // After the timeout the pond can be used again, but the panel still shows until 2.5
            // seconds later.
            Assert.True(_panel.activeSelf);
            Engine.RunSeconds(2.5f);
            Assert.False(_panel.activeSelf);
            Assert.Empty(Engine.Exceptions);
        }

        [Fact]
        public void AnotherTimerEndingDuringAWaveDoesNotFailTheAttempt()
        {
            BuildLake(10f);
            Interact();
            Engine.RunSeconds(1f);
            // Another timer of the game (a lamp, a chest...) ends during the wave: the attempt goes on.
            TimeCounterEvent.Trigger(TimeCounterTypes.TimerEnded, 0f);
            Engine.TapKey(KeyCode.A);
            Engine.TapKey(KeyCode.S);
            Engine.RunSeconds(2.5f);
            // The catch still arrives after the unrelated TimerEnded event.
            Assert.Equal(2, _inventory.GetQuantity("Fish"));
            Assert.Empty(Engine.Exceptions);
        }
    }
}
