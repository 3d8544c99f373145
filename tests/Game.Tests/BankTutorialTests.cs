/*
 * Drives the level 2 bank tutorial through three inputs: the dialogue variable set with Lua,
 * clicks on the listed investment's Select and Mortgage children, and the store's close button.
 * Each test first calls BuildLevel and ActivateStep(0), then advances game time with
 * Engine.RunSeconds and reads the visible hints through Shown. The hints come and go on timers, so
 * each wait in a test is part of what it checks. The last test also covers the store frame's alpha
 * and raycast state, the HUD, and what the list holds after the store is reopened.
 */
using System.Linq;
using GallaTix.FuryCash.Handlers;
using PixelCrushers.DialogueSystem;
using TMPro;
using UnityEngine;
using Xunit;

namespace Game.Tests
{
    /// <summary>The level 2 bank tutorial (BankSteps) over the bank store, and the store's closing (which ends the tutorial) and reopening.</summary>
    public class BankTutorialTests : GameTest
    {
        /// <summary>
        /// Each id sits at the same index as its indication object in _indications; Shown relies on
        /// this pairing to turn active objects back into ids.
        /// </summary>
        private static readonly int[] Ids = { 0, 2, 3, 4 };
        private GameObject _list, _hud, _bg;
        private CanvasGroup _frame;
        private BaseElementInteractable _close;
        private GameObject[] _indications;
        private OnBoardingLevel2Controller _tutorial;

        public BankTutorialTests()
        {
            // xUnit creates a new instance for each test, so this static call runs before every
            // test and clears state that tests would otherwise share.
            EarningCurrencyState.DeactivateLevelContext();
        }

        /// <summary>The bank scene (BankLevel, one bought bakery) with a close button, and the level 2 onboarding.</summary>
        private void BuildLevel()
        {
            // Declared outside the lambda so the investment state can be set on it once the first
            // frames have run.
            BankLevel level = null;
            Engine.Build(() =>
            {
                level = BankLevel.Build(withCloseButton: true);
                _list = level.List;
                _hud = level.Hud;
                _frame = level.Frame;
                _close = level.Close;

                var onboarding = new GameObject("Onboarding");
                _bg = BankLevel.Child<RectTransform>(onboarding, "IndicationBg").gameObject;
                // The indications are children of IndicationBg, so hiding the background hides
                // every hint; Shown checks the background first for that reason.
                _indications = Ids.Select(id => BankLevel.Child<OnBoardingIndication>(_bg, "Indication" + id).gameObject).ToArray();
                for (int i = 0; i < Ids.Length; i++)
                {
                    Engine.SetField(_indications[i].GetComponent<OnBoardingIndication>(), "indicationID", Ids[i]);
                }
                var view = onboarding.AddComponent<OnBoardingView>();
                // The short show time of 0.2 s lets the first hint appear within the 0.5 s wait
                // that follows ActivateStep(0).
                Engine.SetField(view, "indicationTime", 0.2f);
                Engine.SetField(view, "displayDuration", 30f);
                Engine.SetField(view, "indicationBg", _bg.GetComponent<RectTransform>());
                Engine.SetField(view, "canvasGroup", onboarding.AddComponent<CanvasGroup>());
                Engine.SetField(view, "indicationItems", _indications.Select(i => i.GetComponent<OnBoardingIndication>()).ToArray());
                _tutorial = onboarding.AddComponent<OnBoardingLevel2Controller>();
            });
            Engine.RunFrames(2);
            // The bakery is marked Bought only after two frames have run; it is the single entry
            // the tests later find in the list.
            level.Investments.SetInvestmentState(level.Baker, InvestStates.Bought);
        }

        /// <summary>
        /// For example, with the background active and indications 1 and 3 active, this returns {2,
        /// 4}; with the background inactive it returns an empty array, whatever the children's
        /// state.
        /// </summary>
        private int[] Shown() => _bg.activeSelf
            ? Ids.Where((id, i) => _indications[i].activeSelf).ToArray()
            : new int[0];

        [Fact]
        public void TutorialFollowsTheDialogueTheSelectionAndTheMortgageThenEnds()
        {
            BuildLevel();
            _tutorial.ActivateStep(0);
            Engine.RunSeconds(0.5f);
            Assert.Equal(new[] { 0 }, Shown());

            // The dialogue sets Bank: the hint hides, then the next one comes a second later.
            Lua.Run("Variable['Bank'] = true");
            // Half a second after Bank is set, no hint shows; after one more second, hint 2 shows.
            Engine.RunSeconds(0.5f);
            Assert.Empty(Shown());
            Engine.RunSeconds(1f);
            Assert.Equal(new[] { 2 }, Shown());

            // Opens the bank store, which is what lists the bought investment as an
            // InvestmentDisplayTemplate.
            Lua.Run("BankLoan(0, 0)");
            var entry = _list.GetComponentsInChildren<InvestmentDisplayTemplate>().Single();
            Engine.Click(entry.transform.Find("Select").gameObject);
            Engine.RunSeconds(0.3f);
            Assert.Equal(new[] { 3 }, Shown());
            Engine.Click(entry.transform.Find("Mortgage").gameObject);
            Engine.RunSeconds(1f);
            Assert.Equal(new[] { 4 }, Shown());
            Engine.RunSeconds(6f);
            Assert.Empty(Shown());
            Assert.Empty(Engine.Exceptions);
        }

        [Fact]
        public void ClosingTheBankBeforeTheDialogueEndsTheTutorialForGood()
        {
            BuildLevel();
            _tutorial.ActivateStep(0);
            Lua.Run("BankLoan(0, 0)");
            // The close click must register before the dialogue sets Bank; after that, no hint may
            // appear even 1.5 s later.
            Assert.True(Engine.Click(_close.gameObject));
            Lua.Run("Variable['Bank'] = true");
            Engine.RunSeconds(1.5f);
            Assert.Empty(Shown());
            Assert.Empty(Engine.Exceptions);
        }

        [Fact]
        public void ClosingTheStoreGivesTheHudBackAndReopeningListsEachInvestmentOnce()
        {
            BuildLevel();
            // The store frame starts hidden and the HUD visible; BankLoan reverses both, and
            // closing restores them.
            Assert.Equal(0f, _frame.alpha);
            Assert.True(_hud.activeSelf);
            _tutorial.ActivateStep(0);
            Lua.Run("Variable['Bank'] = true");
            Engine.RunSeconds(1.5f);
            Assert.Equal(new[] { 2 }, Shown());

            Lua.Run("BankLoan(0, 0)");
            Assert.Equal(1f, _frame.alpha);
            Assert.True(_frame.blocksRaycasts);
            Assert.False(_hud.activeSelf);
            Assert.True(Engine.Click(_close.gameObject));
            Assert.Equal(0f, _frame.alpha);
            Assert.False(_frame.blocksRaycasts);
            Assert.True(_hud.activeSelf);
            Assert.False(_close.IsActive);
            // Closing the bank mid-tutorial ends it.
            Engine.RunSeconds(8f);
            Assert.Empty(Shown());

            // The store is opened twice; the inactive-inclusive search and Single then require
            // exactly one entry, with its name text filled in.
            Lua.Run("BankLoan(0, 0)");
            Lua.Run("BankLoan(0, 0)");
            Engine.Step();
            var entry = _list.GetComponentsInChildren<InvestmentDisplayTemplate>(true).Single();
            Assert.True(entry.gameObject.activeSelf);
            Assert.Equal("Panadería", Engine.GetField<TextMeshProUGUI>(entry, "investmentNameText").text);
            Assert.Empty(Engine.Exceptions);
        }
    }
}
