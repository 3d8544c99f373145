/*
 * Drives the loan shark's loan book through its interactable and decision panel, then through the
 * manager's API directly. It checks how installments are collected on each night event. BuildLevel
 * creates the wallet, the shared decision panel and the shark object with a fixed guid, then runs
 * two frames. Reusing the same guid after a restart lets the Load game event restore the saved
 * balance.
 */
using GallaTix.FuryCash.Gameplay;
using MoreMountains.Tools;
using UnityEngine;
using Xunit;

namespace Game.Tests
{
    public class LoanSharkTests : GameTest
    {
        private WalletLevel _level;
        private LoanSharkLoanManager _loans;
        private NPCOfferDecisionPanel _panel;
        private GameObject _shark;

        /// <summary>A level with the wallet, the shared decision panel and El Fixer with his loan book.</summary>
        private void BuildLevel()
        {
            Engine.Build(() =>
            {
                _level = WalletLevel.Build();

                _panel = WalletLevel.BuildDecisionPanel();

                _shark = new GameObject("ElFixer");
                _shark.AddComponent<BoxCollider2D>();
                _loans = _shark.AddComponent<LoanSharkLoanManager>();
                // A fixed guid, so the rebuilt manager after Restart matches the state saved
                // before it.
                _loans.SetGuid("el-fixer");
                _shark.AddComponent<LoanSharkInteractable>();
            });
            Engine.RunFrames(2);
        }

        [Fact]
        public void LoanPaysInAndNightsCollectInstallmentsThatSurviveARestart()
        {
            BuildLevel();
            // Entering the trigger puts the player in range; the X key then opens the decision
            // panel.
            Engine.Send(_shark, "OnTriggerEnter2D", _level.Player.GetComponent<BoxCollider2D>());
            Engine.TapKey(KeyCode.X);
            Assert.True(_panel.IsOpen);

            Engine.Click(GameObject.Find("PlusButton"));
            Engine.RunFrames(2);
            // X a second time accepts the chosen amount.
            Engine.TapKey(KeyCode.X);

            // 150 borrowed at 30 %: 195 owed in five nightly installments of 39.
            Assert.Equal(150, _level.Money.CoinsQuantity);
            Assert.Equal(195, _loans.RemainingBalance);
            Assert.Equal(39, _loans.CurrentInstallmentAmount);
            Assert.False(_loans.CanRequestNewLoan);

            TimeOfDayEvent.Trigger(TimeOfDay.Night, 1);
            // The first night collects one installment: 150 − 39 = 111 in the wallet and 195 − 39
            // = 156 still owed.
            Assert.Equal(111, _level.Money.CoinsQuantity);
            Assert.Equal(156, _loans.RemainingBalance);

            Restart();
            BuildLevel();
            // Load is triggered by hand after rebuilding, and the saved remaining balance of 156
            // comes back.
            MMGameEvent.Trigger("Load");
            Assert.Equal(156, _loans.RemainingBalance);
            Assert.Empty(Engine.Exceptions);
        }

        [Fact]
        public void MissedNightAddsALateChargeAndThePaidOffLoanFreesTheShark()
        {
            BuildLevel();
            Assert.True(_loans.TryRequestLoan(100, false, out _));
            // A second request is refused while a loan is still active.
            Assert.False(_loans.TryRequestLoan(100, false, out _));
            // Removing the borrowed 100 leaves the wallet empty, so the first night cannot pay.
            _level.Money.LessMoney(100);

            // 130 owed, installment 26; nothing in the wallet: 20 % of 26 rounds up to 6.
            TimeOfDayEvent.Trigger(TimeOfDay.Night, 1);
            Assert.Equal(136, _loans.RemainingBalance);

            _level.Money.AddMoney(1000);
            // Stops as soon as the loan is cleared, with night 7 as the last attempt.
            for (int night = 2; night <= 7 && _loans.HasActiveLoan; night++)
            {
                TimeOfDayEvent.Trigger(TimeOfDay.Night, night);
            }
            Assert.False(_loans.HasActiveLoan);
            // Exactly the 136 owed, late charge included, left the 1000 in the wallet.
            Assert.Equal(1000 - 136, _level.Money.CoinsQuantity);
            Assert.True(_loans.CanRequestNewLoan);
            Assert.Empty(Engine.Exceptions);
        }
    }
}
