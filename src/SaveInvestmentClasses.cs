/*
 * A serializable flat record holding one investment's saved progress and tuning values as enums, a
 * string and whole integers. It has no behavior of its own; values are only copied in and out of
 * its public fields.
 */
using System;

[Serializable]
public class InvestDataSave
{
    public int economySchemaVersion;
    public InvestStates investState;

    public string npc;
    public int investmentOrder;

    public int initialDaysInDebt;
    public int daysInDebt;
    public int dailyContribute;
    public int singleDayContribute;
    public InvestmentMarketState marketState;
    public int marketResilience;
    public int randomSeed;

    public int investMoney;
    public int mortgageExpense;
    public int sellValue;
    public int dailyEarned;
    public int expectedDailyEarned;
    public int maxDailyContribute;
    public int targetTerminalDailyEarned;
    /// <summary>
    /// Every tuning value from here down is an int, so each rate can only be saved in whole-number
    /// steps.
    /// </summary>
    public int contributionMarketExposurePercent;
    public int balanceLevel;
    public int defaultMarketState;
    public int bearMultiplierPercent;
    public int baseMultiplierPercent;
    public int bullMultiplierPercent;
    public int varianceMinPercent;
    public int varianceMaxPercent;
    public int volatilityPercent;
    public int marketRegimeVolatilityPercent;
    public int contributionSellRecoveryPercent;
    public int sellYieldPremiumPercent;
    public int bearSellMultiplierPercent;
    public int baseSellMultiplierPercent;
    public int bullSellMultiplierPercent;
    public int baseToBearChancePercent;
    public int baseToBullChancePercent;
    public int bearToBaseChancePercent;
    public int bullToBaseChancePercent;
    public int initialMarketResilience;
    public int maxMarketResilience;
}
