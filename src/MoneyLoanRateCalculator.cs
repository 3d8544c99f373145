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
    /// Absolute value of (-maxQuest / (minRate - maxRate)) * progress - maxRate. E.g. min 2, max
    /// 10, 8 quests: slope 1, so progress 0 gives 10 and progress 8 gives 2. When minRate equals
    /// maxRate the slope divides by zero.
    /// </summary>
    int LinearEquation(int progress)
    {
        float x = progress;
        float y1 = maxRate, y2 = 1f;
        float x2 = minQuest - maxQuest;
        y2 = minRate - maxRate;
        return (int)Mathf.Abs(((x2 / y2) * x) - y1);
    }
}
