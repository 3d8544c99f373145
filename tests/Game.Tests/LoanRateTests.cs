using PixelCrushers.DialogueSystem;
using UnityEngine;
using Xunit;

namespace Game.Tests
{
    /// <summary>The mortgage rate falls from the highest rate at no progress to the lowest at the last quest.</summary>
    public class LoanRateTests : GameTest
    {
        [Fact]
        public void RateFallsFromMaxAtNoProgressToMinAtTheLastQuest()
        {
            for (int i = 0; i < 16; i++)
            {
                QuestLog.SetQuestState("RateQuest" + i, i < 5 ? QuestState.Success : QuestState.Unassigned);
            }
            var settings = Engine.CreateAsset<InvestSettingsSO>(so => { so.minLoanRate = 2; so.maxLoanRate = 10; });
            var rates = new MoneyLoanRateCalculator(settings);

            Assert.Equal(10, rates.CalculateLoanRate(0));
            Assert.Equal(7, rates.CalculateLoanRate(5));
            Assert.Equal(2, rates.CalculateLoanRate(16));
        }
    }
}
