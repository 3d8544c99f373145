/*
 * Plays the mortgage flow through the bank. The BankLevel scene is built, then given 100 coins and
 * a bought bakery, and opened with the Lua call the dialogue makes. Its one listed entry is then
 * selected and mortgaged by simulated clicks, and the test checks the investment state, the wallet
 * and the rebuilt list.
 */
using System.Linq;
using GallaTix.FuryCash.Handlers;
using PixelCrushers.DialogueSystem;
using TMPro;
using UnityEngine;
using Xunit;

namespace Game.Tests
{
    public class BankTests : GameTest
    {
        public BankTests()
        {
            // xUnit makes a new instance for each test, so the level context is deactivated before
            // every test in this class.
            EarningCurrencyState.DeactivateLevelContext();
        }

        [Fact]
        public void MortgagingABoughtInvestmentFromTheBankMarksItMortgagedAndPaysTheExpense()
        {
            BankLevel level = null;
            Engine.Build(() => level = BankLevel.Build(withCloseButton: false));
            Engine.RunFrames(2);
            level.Wallet.AddMoney(100);
            level.Investments.SetInvestmentState(level.Baker, InvestStates.Bought);

            // The dialogue opens the bank; the bought bakery is listed with its mortgage value.
            Lua.Run("BankLoan(0, 0)");
            Assert.False(level.Hud.activeSelf);
            var entry = level.List.GetComponentsInChildren<InvestmentDisplayTemplate>().Single();
            Assert.Equal("300", Engine.GetField<TextMeshProUGUI>(entry, "investmentValueText").text);

            Engine.Click(entry.transform.Find("Select").gameObject);
            var mortgage = entry.transform.Find("Mortgage").gameObject;
            // The Mortgage button of a bought entry is checked as shown after Select has been
            // clicked.
            Assert.True(mortgage.activeSelf);
            Engine.Click(mortgage);

            var bakeryData = level.Investments.DisplayCurrentInvestments().Single();
            Assert.Equal(InvestStates.Mortgaged, bakeryData.InvestState);
            // The 100 coins added above plus the bakery's mortgage value of 300.
            Assert.Equal(400, level.Wallet.CoinsQuantity);
            // A mortgaged investment can no longer be mortgaged: the rebuilt list offers no mortgage button.
            Engine.Step();
            var again = level.List.GetComponentsInChildren<InvestmentDisplayTemplate>().Single();
            Assert.False(again.transform.Find("Mortgage").gameObject.activeSelf);
            Assert.Empty(Engine.Exceptions);
        }
    }
}
