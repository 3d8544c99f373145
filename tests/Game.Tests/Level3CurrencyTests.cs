/*
 * Checks level 3's currency rules in a scene loaded by name. The inflation profile raises prices
 * along a curve over the days and sets an exchange rate to Orc money. A trigger volume marks the
 * Orc quarter. The test moves time forward, checks prices and the shown rate, and then walks the
 * player into the quarter. There it accepts the offered conversion and checks where income goes
 * inside and outside the quarter.
 */
using GallaTix.FuryCash.Gameplay;
using GallaTix.FuryCash.Gameplay.Level3;
using GallaTix.FuryCash.UI.Views;
using MoreMountains.InventoryEngine;
using TMPro;
using UnityEngine;
using Xunit;

namespace Game.Tests
{
    public class Level3CurrencyTests : GameTest
    {
        private WalletLevel _level;
        private NPCOfferDecisionPanel _panel;
        private Level3InflationController _inflation;
        private TextMeshProUGUI _rateText;
        private GameObject _orcZone;

        /// <summary>Level 3: prices double over four days; 4 common coins buy one Orc at day 0.</summary>
        private void LoadLevel3()
        {
            // The curve runs linearly from 1 at day 0 to 2 at day 4, so day 2 gives 1.5; with an
            // Orc multiplier of 4 the rate starts at 1 / 4 = 0.25.
            var profile = Engine.CreateAsset<InflationProfileSO>(p =>
            {
                Engine.SetField(p, "priceMultiplierCurve", AnimationCurve.Linear(0f, 1f, 4f, 2f));
                Engine.SetField(p, "orcItemPrizeMultiplier", 4);
                Engine.SetField(p, "itemScalizationMultiplier", 1);
            });
            // The level is built inside a scene registered under the level 3 name and then loaded,
            // rather than through Engine.Build.
            Engine.RegisterScene("FuryCash_Dev_Level3", () =>
            {
                _level = WalletLevel.Build();
                _panel = WalletLevel.BuildDecisionPanel();
                _inflation = new GameObject("Inflation").AddComponent<Level3InflationController>();
                Engine.SetField(_inflation, "inflationProfile", profile);
                new GameObject("CurrencyContext").AddComponent<LevelCurrencyContextController>();
                new GameObject("ConversionPrompt").AddComponent<Level3CurrencyConversionPromptController>();

                var view = new GameObject("ExchangeRateView");
                // The rate text is found under the view by its name, ExchangeRate_OrcMoney_Value.
                _rateText = new GameObject("ExchangeRate_OrcMoney_Value").AddComponent<TextMeshProUGUI>();
                _rateText.transform.SetParent(view.transform);
                view.AddComponent<Level3CurrencyExchangeRateView>();

                _orcZone = new GameObject("OrcQuarter");
                _orcZone.AddComponent<BoxCollider2D>();
                Engine.SetField(_orcZone.AddComponent<CurrencyAreaVolume>(), "currency", MoneyType.Orc);
            });
            Engine.LoadSceneNow("FuryCash_Dev_Level3");
            Engine.RunFrames(2);
        }

        [Fact]
        public void DaysRaisePricesAndRateAndTheOrcQuarterConvertsTheWalletAndEarnsOrc()
        {
            LoadLevel3();
            _level.Money.AddMoney(100);
            Assert.Equal("0.25", _rateText.text);

            // Night of day 2 gives a factor of 1.5, so 100 common costs 150, and 100 × 1.5 / 4 =
            // 37.5 rounds to 38 Orc; the rate 0.375 is shown as "0.38".
            TimeOfDayEvent.Trigger(TimeOfDay.Night, 2);
            Assert.Equal(150, _inflation.GetPrice(100, MoneyType.Common));
            Assert.Equal(38, _inflation.GetPrice(100, MoneyType.Orc));
            Assert.Equal("0.38", _rateText.text);

            var playerCollider = _level.Player.GetComponent<BoxCollider2D>();
            // Entering the quarter opens the decision panel; after two frames, pressing X converts
            // the wallet.
            Engine.Send(_orcZone, "OnTriggerEnter2D", playerCollider);
            Assert.True(_panel.IsOpen);
            Engine.RunFrames(2);
            Engine.TapKey(KeyCode.X);

            // 100 common at 0.375 gives 37 Orc; the whole common balance is spent.
            Assert.Equal(0, _level.Money.CoinsQuantity);
            // The conversion gives 37 Orc, while the price check above rounded the same 37.5 up to
            // 38.
            Assert.Equal(37, _level.Money.OrcCoinsQuantity);

            // Inside the quarter, internal income arrives as Orc: 37 + 10 = 47.
            _level.Money.AddMoney(10, ItemSourceType.Internal);
            Assert.Equal(47, _level.Money.OrcCoinsQuantity);

            // After leaving, the same income is common again and the Orc balance stays at 47.
            Engine.Send(_orcZone, "OnTriggerExit2D", playerCollider);
            _level.Money.AddMoney(10, ItemSourceType.Internal);
            Assert.Equal(10, _level.Money.CoinsQuantity);
            Assert.Equal(47, _level.Money.OrcCoinsQuantity);
            Assert.Empty(Engine.Exceptions);
        }
    }
}
