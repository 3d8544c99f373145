using UnityEngine;

using PixelCrushers.DialogueSystem;

[System.Serializable]
public class MoneyLoanRateCalculator
{
    int minRate;
    int maxRate;
    int minQuest;
    int maxQuest;

    /// <summary>
    /// maxQuest is the quest total counted when this is built, so quests added later do not change
    /// the scale.
    /// </summary>
    public MoneyLoanRateCalculator(InvestSettingsSO settings)
    {
        minRate = settings.minLoanRate;
        maxRate = settings.maxLoanRate;

        minQuest = 0;
        var unassigned = QuestLog.GetAllQuests(QuestState.Unassigned).Length;
        var active = QuestLog.GetAllQuests(QuestState.Active).Length;
        var succ = QuestLog.GetAllQuests(QuestState.Success).Length;
        var returnToNpc = QuestLog.GetAllQuests(QuestState.ReturnToNPC).Length;

        maxQuest = unassigned+active+succ+returnToNpc;
    }
    public int CalculateLoanRate(int progress)
    {
        return LinearEquation(progress);
    }

    /// <summary>
    /// Absolute value of ((minRate - maxRate) / -maxQuest) * progress - maxRate: the rate falls from
    /// maxRate at progress 0 to minRate at the last quest. E.g. min 2, max 10, 16 quests: progress 0
    /// gives 10, progress 16 gives 2. With no quests the rate stays at maxRate.
    /// </summary>
    int LinearEquation(int progress)
    {
        float x = progress;
        float y1 = maxRate, y2 = 1f;
        float x2 = minQuest - maxQuest;
        y2 = minRate - maxRate;
        if (x2 == 0)
            return maxRate;
        return (int)Mathf.Abs(((y2 / x2) * x) - y1);
    }
}
