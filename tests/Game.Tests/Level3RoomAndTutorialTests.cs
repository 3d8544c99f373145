/*
 * Checks two Level 3 behaviours: the Orc tavern room switching the wallet's earning currency, and
 * the one-time Level 3 tutorials. The test class is itself a TutorialPanelEvent listener and
 * records each shown tutorial id in a list. That list lives on the test instance, so it keeps
 * growing across restarts. RegisterLevel3 builds the scene and LoadLevel3 loads it and runs two
 * frames before any assertion. Tutorial "shown" flags persist in PlayerPrefs under a key built
 * from the user email, the save id and the tutorial id, so they survive a restart.
 */
using System.Collections.Generic;
using GallaTix.FuryCash.Gameplay;
using GallaTix.FuryCash.Gameplay.Level3;
using GallaTix.FuryCash.UI.Views;
using MoreMountains.InventoryEngine;
using MoreMountains.Tools;
using MoreMountains.TopDownEngine;
using TMPro;
using UnityEngine;
using Xunit;

namespace Game.Tests
{
    /// <summary>
    /// Listens for TutorialPanelEvent so the tests can see which tutorials open and in what order.
    /// </summary>
    public class Level3RoomAndTutorialTests : GameTest, MMEventListener<TutorialPanelEvent>
    {
        private const string Level3 = "FuryCash_Dev_Level3";
        /// <summary>
        /// Ids are appended in arrival order and never cleared, so later assertions count on ids
        /// from earlier loads still being present.
        /// </summary>
        private readonly List<string> _tutorialsShown = new List<string>();
        private WalletLevel _level;
        private NPCOfferDecisionPanel _panel;
        private GameObject _tavern;

        public Level3RoomAndTutorialTests()
        {
            // Registered in the constructor so the intro tutorial is caught on the first load of
            // every test.
            this.MMEventStartListening<TutorialPanelEvent>();
        }

        public override void Dispose()
        {
            // Unregistered before the base teardown so the static event manager keeps no reference
            // to this finished test.
            this.MMEventStopListening<TutorialPanelEvent>();
            base.Dispose();
        }

        /// <summary>Quitting drops every event listener, so the test listens again.</summary>
        private void RestartAndListen()
        {
            Restart();
            this.MMEventStartListening<TutorialPanelEvent>();
        }

        /// <summary>
        /// Appends only the id; sequence assertions such as { Intro, Inflation } depend on this
        /// ordering.
        /// </summary>
        public void OnMMEvent(TutorialPanelEvent e) => _tutorialsShown.Add(e.TutorialId);

        /// <summary>Level 3 as Level3CurrencyTests builds it, with the tutorial coordinator and an Orc tavern room
        /// (the player spawns in it when spawnInTavern) built before the currency context.</summary>
        private void RegisterLevel3(bool spawnInTavern = false)
        {
            // The inflation profile is configured through private fields by name. Its price curve
            // runs linearly from 1 at time 0 to 2 at time 4.
            var profile = Engine.CreateAsset<InflationProfileSO>(p =>
            {
                Engine.SetField(p, "priceMultiplierCurve", AnimationCurve.Linear(0f, 1f, 4f, 2f));
                Engine.SetField(p, "orcItemPrizeMultiplier", 4);
                Engine.SetField(p, "itemScalizationMultiplier", 1);
            });
            Engine.RegisterScene(Level3, () =>
            {
                // The tavern is created before the currency context controller so the room and its
                // binding exist when that controller starts.
                _tavern = new GameObject("OrcTavern");
                // A trigger collider, so the tests can drive entry and exit by sending
                // OnTriggerEnter2D and OnTriggerExit2D directly.
                _tavern.AddComponent<BoxCollider2D>().isTrigger = true;
                _tavern.AddComponent<Room>().CurrentRoom = spawnInTavern;
                // Binds this room to MoneyType.Orc through the private "currency" field.
                Engine.SetField(_tavern.AddComponent<Level3CurrencyRoomBinding>(), "currency", MoneyType.Orc);

                _level = WalletLevel.Build();
                _panel = WalletLevel.BuildDecisionPanel();
                var inflation = new GameObject("Inflation").AddComponent<Level3InflationController>();
                Engine.SetField(inflation, "inflationProfile", profile);
                new GameObject("CurrencyContext").AddComponent<LevelCurrencyContextController>();
                new GameObject("ConversionPrompt").AddComponent<Level3CurrencyConversionPromptController>();
                var view = new GameObject("ExchangeRateView");
                // The text object is parented under the view before the view component is added,
                // so the view can find its child by name.
                new GameObject("ExchangeRate_OrcMoney_Value").AddComponent<TextMeshProUGUI>().transform.SetParent(view.transform);
                view.AddComponent<Level3CurrencyExchangeRateView>();
                new GameObject("Tutorials").AddComponent<Level3TutorialCoordinator>();
            });
        }

        private void LoadLevel3(bool spawnInTavern = false)
        {
            RegisterLevel3(spawnInTavern);
            // Two frames let Start and the following frame run; the room only counts from the
            // frame after load.
            Engine.LoadSceneNow(Level3);
            Engine.RunFrames(2);
        }

        [Fact]
        public void OrcTavernMakesEarningsOrcWhileThePlayerIsInsideAndOffersToConvertTheWalletOnEntry()
        {
            LoadLevel3(spawnInTavern: true);
            var player = _level.Player.GetComponent<BoxCollider2D>();

            // Spawned inside: the room counts from the frame after load; an empty wallet is not offered a conversion.
            Assert.Equal(MoneyType.Orc, LevelCurrencyContextController.Instance.CurrentEarningCurrency);
            Assert.False(_panel.IsOpen);
            // Inside the tavern, 10 earned coins go to OrcCoinsQuantity and not to CoinsQuantity.
            _level.Money.AddMoney(10, ItemSourceType.Internal);
            Assert.Equal(10, _level.Money.OrcCoinsQuantity);

            // After leaving, earnings return to common coins: the 100 added next lands in
            // CoinsQuantity.
            Engine.Send(_tavern, "OnTriggerExit2D", player);
            _level.Money.AddMoney(100, ItemSourceType.Internal);
            Assert.Equal(100, _level.Money.CoinsQuantity);

            // Back in: the conversion is offered once; declined, the common coins stay and earnings are Orc again.
            Engine.Send(_tavern, "OnTriggerEnter2D", player);
            Assert.True(_panel.IsOpen);
            Engine.RunFrames(2);
            // Escape declines the conversion offer. The frames before and after let the panel open
            // fully and then close.
            Engine.TapKey(KeyCode.Escape);
            Engine.RunFrames(2);
            Assert.False(_panel.IsOpen);
            Assert.Equal(100, _level.Money.CoinsQuantity);
            _level.Money.AddMoney(5, ItemSourceType.Internal);
            // The declined offer leaves the 100 common coins untouched, and Orc earnings resume:
            // 10 + 5 = 15.
            Assert.Equal(15, _level.Money.OrcCoinsQuantity);

            // The tavern is switched off with the player inside: the wallet goes back to common.
            _tavern.SetActive(false);
            _level.Money.AddMoney(5, ItemSourceType.Internal);
            // Once the room is disabled, the next 5 coins go to common (100 + 5 = 105), and Orc
            // stays at 15.
            Assert.Equal(105, _level.Money.CoinsQuantity);
            Assert.Equal(15, _level.Money.OrcCoinsQuantity);
            Assert.Empty(Engine.Exceptions);
        }

        [Fact]
        public void Level3TutorialsShowOncePerSaveTheIntroOnEntryAndInflationOnTheFirstRateChange()
        {
            // The user email and save id together make up the PlayerPrefs key that marks a
            // tutorial as seen.
            PlayerPrefs.SetString("UserEmail", "ana@example.com");
            GameDataSaveLoaderController.SaveId = "slot1";
            LoadLevel3();
            // Nothing is shown during the two load frames; the intro needs some time to pass
            // first.
            Assert.Empty(_tutorialsShown);
            Engine.RunSeconds(0.5f);
            Assert.Equal(new[] { "LVL3_Intro" }, _tutorialsShown);
            // The flag is stored as 1 under prefix.email.saveId.tutorialId.
            Assert.Equal(1, PlayerPrefs.GetInt("CashRPG.Level3Tutorial.ana@example.com.slot1.LVL3_Intro"));

            // A night passes: the rate moves, and the inflation tutorial follows; later changes show nothing new.
            TimeOfDayEvent.Trigger(TimeOfDay.Night, 1);
            Engine.RunSeconds(0.5f);
            // The second night shows no new tutorial, because the inflation tutorial is only tied
            // to the first rate change.
            TimeOfDayEvent.Trigger(TimeOfDay.Night, 2);
            Engine.RunSeconds(0.5f);
            Assert.Equal(new[] { "LVL3_Intro", "LVL3_Inflation" }, _tutorialsShown);

            // The same save after a restart: nothing again. Another save slot gets the intro afresh.
            RestartAndListen();
            GameDataSaveLoaderController.SaveId = "slot1";
            // Same save id after a restart: the stored flags suppress both tutorials, so the count
            // stays at 2.
            LoadLevel3();
            TimeOfDayEvent.Trigger(TimeOfDay.Night, 3);
            Engine.RunSeconds(0.5f);
            Assert.Equal(2, _tutorialsShown.Count);
            RestartAndListen();
            GameDataSaveLoaderController.SaveId = "slot2";
            LoadLevel3();
            Engine.RunSeconds(0.5f);
            // A new save id gives a new key, so the intro shows again; it is the third recorded
            // entry.
            Assert.Equal("LVL3_Intro", _tutorialsShown[2]);

            // Outside level 3 no tutorial shows.
            RestartAndListen();
            GameDataSaveLoaderController.SaveId = "slot3";
            // Only the coordinator is built in a scene with another name, to show that the scene
            // name alone gates the tutorials.
            Engine.RegisterScene("FuryCash_Dev_Level2", () => new GameObject("Tutorials").AddComponent<Level3TutorialCoordinator>());
            Engine.LoadSceneNow("FuryCash_Dev_Level2");
            Engine.RunSeconds(1f);
            Assert.Equal(3, _tutorialsShown.Count);
            Assert.Empty(Engine.Exceptions);
        }
    }
}
