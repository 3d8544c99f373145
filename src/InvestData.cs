using MoreMountains.InventoryEngine;
using PixelCrushers.DialogueSystem;
using System;
using UnityEngine;

/// <summary>
/// It is a container of investment data.
/// This class represents one investment item.
/// </summary>
[Serializable]
public class InvestData
{
    public bool fakeInvestment;
    public int investMoney;
    public int mortgageExpense;
    public int sellValue;
    public int dailyEarned;
    public int expectedDailyEarned;
    public int maxDailyContribute;
    [Tooltip("Daily yield this investment should reach when maxDailyContribute is fully funded. 0 keeps the legacy contribution ROI calculation.")]
    public int targetTerminalDailyEarned;
    [Tooltip("Editor/balance metadata only. Used to group investments by game level in economy tools.")]
    public int balanceLevel;
    public bool starterInvestment;
    public int quantityItemToTake;
    public int quantityItemToGive;
    public MoneyType moneyInventory;
    public InventoryItem itemToTake;
    public InventoryItem itemToGive;
    public NPCInvestSO npc;
    public QuestState stateBeforeBuy;
    public string questName;
    [Tooltip("0 keeps this investment close to its configured variance and drift chances. Higher values widen nightly return variance and make Bear/Base/Bull changes more frequent.")]
    [Range(0f, 100f)]
    public int volatilityPercent;
    public int initialMarketResilience;
    [Tooltip("How much of contribution-funded yield is exposed to market state and nightly variance. 0 is stable, 100 is fully speculative.")]
    [Range(0f, 100f)]
    public int contributionMarketExposurePercent = 60;
    public InvestmentMarketState defaultMarketState = InvestmentMarketState.Base;
    public int bearMultiplierPercent = 70;
    public int baseMultiplierPercent = 100;
    public int bullMultiplierPercent = 125;
    public int varianceMinPercent = 96;
    public int varianceMaxPercent = 104;
    [Tooltip("How quickly this investment changes Bear/Base/Bull regimes. Separate from nightly payout volatility so market states can last multiple days.")]
    [Range(0f, 100f)]
    public int marketRegimeVolatilityPercent = 20;
    [Tooltip("Percent of contributed principal recovered when selling before market multipliers.")]
    [Range(0f, 150f)]
    public int contributionSellRecoveryPercent = 85;
    [Tooltip("Percent of current contribution-funded yield added as sell premium before market multipliers.")]
    [Range(0f, 300f)]
    public int sellYieldPremiumPercent = 100;
    [Tooltip("Sell value multiplier when this investment is in Bear.")]
    public int bearSellMultiplierPercent = 75;
    [Tooltip("Sell value multiplier when this investment is in Base.")]
    public int baseSellMultiplierPercent = 100;
    [Tooltip("Sell value multiplier when this investment is in Bull.")]
    public int bullSellMultiplierPercent = 125;
    public int baseToBearChancePercent = 6;
    public int baseToBullChancePercent = 5;
    public int bearToBaseChancePercent = 28;
    public int bullToBaseChancePercent = 20;
    public int maxMarketResilience = 100;

    /// <summary>
    /// With read-only property get the icon of the investment.
    /// </summary>
    public Sprite ItemSprite => _itemSprite;

    private Sprite _itemSprite;
    /// <summary>
    /// This method simply inject the itemsprite to the class.
    /// </summary>
    /// <param name="itemSprite">Receives the sprite using GetItemSpriteMethod from InventoryItem. </param>
    public void SetItemSprite(Sprite itemSprite) { _itemSprite = itemSprite; }

    /// <summary>
    /// With read-only property get the investment state.
    /// </summary>
    public InvestStates InvestState => _investState;
    /// <summary>
    /// With read-only property get the investment's name.
    /// </summary>
    public string ItemName => _itemName;
    /// <summary>
    /// With read-only property get the investment's short description.
    /// </summary>
    public string ItemShortDescription => _itemShortDescription;
    /// <summary>
    /// With read-only property get the investment's long description.
    /// </summary>
    public string ItemLongDescription => _itemLongDescription;
    /// <summary>
    /// With read-only property get the calculated gross percentage of the investment.
    /// </summary>
    public float GrossPercentage => _grossPercentage;
    /// <summary>
    /// With read-only property get the daily contribution of the investment.
    /// </summary>
    public int DailyContribute => _dailyContribute;
    /// <summary>
    /// With read-only property get the position of the investment in the list of investments.
    /// </summary>
    public int InvestmentOrder => _investmentOrder;
    /// <summary>
    /// With read-only property get the initial days in debt of the investment.
    /// </summary>
    public int InitialDaysInDebt => _initialDaysInDebt;
    /// <summary>
    /// With read-only property get the days in debt to return the investment.
    /// </summary>
    public int DaysInDebt => _daysInDebt;
    /// <summary>
    /// With read-only property get the daily contribution of the investment when it is made (take the quantity of money from the inventory).
    /// </summary>
    public int SingleDayContribute => _singleDayContribute;
    /// <summary>
    /// With read-only property get the state of the investment (if it is the first investment of the npc).
    /// </summary>
    public bool IsStarterInvestment => starterInvestment;
    /// <summary>
    /// With read-only property get the current investment condition.
    /// </summary>
    public InvestmentMarketState MarketState => _marketState;
    /// <summary>
    /// With read-only property get the current runtime resilience value.
    /// </summary>
    public int MarketResilience => _marketResilience;
    /// <summary>
    /// With read-only property get the deterministic random seed used by nightly returns.
    /// </summary>
    public int RandomSeed => _randomSeed;
    public int VolatilityPercent => Mathf.Clamp(volatilityPercent, 0, 100);
    public int MarketRegimeVolatilityPercent => Mathf.Clamp(marketRegimeVolatilityPercent, 0, 100);
    public int ContributionMarketExposurePercent => Mathf.Clamp(contributionMarketExposurePercent, 0, 100);
    public int BaselineDailyEarned => ResolveBaselineDailyEarned();
    public int TargetTerminalDailyEarned => ResolveTargetTerminalDailyEarned();
    private string _itemName;
    private string _itemShortDescription;
    private string _itemLongDescription;
    private float _grossPercentage;
    private InvestStates _investState;
    private int _investmentOrder;
    private int _initialDaysInDebt;
    private int _daysInDebt;
    private int _dailyContribute;
    private int _singleDayContribute;
    private InvestmentMarketState _marketState;
    private int _marketResilience;
    private int _randomSeed;
    private bool _marketStateInitialized;
    private bool _marketResilienceInitialized;
    private const float MinimumContributionEfficiency = 0.35f;

    /// <summary>
    /// This method inject the investment's name to the class.
    /// </summary>
    /// <param name="itemName">Receive the value from the investment item contructor.</param>
    public void SetItemName(string itemName) { _itemName = itemName; }
    /// <summary>
    /// This method inject the investment's short description to the class.
    /// </summary>
    /// <param name="itemShortDescription">Receive the value from the investment item contructor.</param>
    public void SetItemShortDescription(string itemShortDescription) { _itemShortDescription = itemShortDescription; }
    /// <summary>
    /// This method inject the investment's long description to the class.
    /// </summary>
    /// <param name="itemLongDescription">Receive the value from the investment item contructor.</param>
    public void SetItemLongDescription(string itemLongDescription) { _itemLongDescription = itemLongDescription; }
    /// <summary>
    /// This method inject the investment's state to the class.
    /// </summary>
    /// <param name="investState">Receive the value from the investment item contructor. The investment state will be confirmed in a future when the InvestmentManager confirms the investment.</param>
    public void SetInvesState(InvestStates investState) { _investState = investState; }
    /// <summary>
    /// This method inject the investment's order in the list of investments to the class.
    /// </summary>
    /// <param name="investmentOrder">Receive the value for locate the investment in the list. This will be used before to save the data.</param>
    public void SetInvestmentOrder(int investmentOrder) { _investmentOrder = investmentOrder; }
    /// <summary>
    /// This method moves the investment one position up in the list of investments.
    /// </summary>
    public void SubstractOrder() { _investmentOrder--; }
    /// <summary>
    /// This method inject the initial days in debt of the investment to the class.
    /// </summary>
    /// <param name="initialDays">Receive the value from the investment item contructor.</param>
    public void SetInitialDaysInDebt(int initialDays) { _initialDaysInDebt = initialDays; }
    /// <summary>
    /// This method inject the investment's days in debt to the class.
    /// </summary>
    /// <param name="daysIndebt">Receive the value from the investment item contructor.</param>
    public void SetDaysInDebt(int daysIndebt) { _daysInDebt = daysIndebt; }
    /// <summary>
    /// This method calculates the investment's gross percentage using the 'investMoney' and the 'dailyEarned' variables.
    /// </summary>
    public void SetGrossPercentage()
    {
        int baselineDailyEarned = ResolveBaselineDailyEarned();
        // With no invested money the percentage falls back to 1 so callers never divide by zero;
        // e.g. baseline 50 on 1000 invested gives 0.05.
        _grossPercentage = investMoney > 0 ? (float)baselineDailyEarned / investMoney : 1; 
    }
    /// <summary>
    /// This method inject the investment's daily contribute to the class. It can be a positive or negative value.
    /// </summary>
    /// <param name="contribute">Receive the value for saving the daily contribute of the investment to the slot.</param>
    public void SetDailyContribute(int contribute)
    { 
        // A negative maxDailyContribute is treated as 0, so the contribution then always clamps to
        // 0.
        int limit = Mathf.Max(0, maxDailyContribute);
        // The contribution is accumulated, not replaced: a negative argument withdraws, and the
        // total stays between 0 and the limit.
        _dailyContribute = Mathf.Clamp(_dailyContribute + contribute, 0, limit);
    }
    /// <summary>
    /// This method inject the investment's daily contribute when it is made (take the quantity of money from the inventory).
    /// </summary>
    /// <param name="singleContribute">Receives the value for saving the daily contribute of the investment to a single slot.</param>
    public void SetSingleDayContribute(int singleContribute) { _singleDayContribute = singleContribute; }
    /// <summary>
    /// This method restarts the investment to its initial state.
    /// </summary>
    public void RestartInvestment()
    {
        _investmentOrder = 0;
        _daysInDebt = 0;
        _dailyContribute = 0;
        _singleDayContribute = 0;
        _initialDaysInDebt = 0;
    }
    /// <summary>
    /// This method substracts the days in debt of the investment.
    /// </summary>
    /// <returns>Returns true if the days in debt are 0.</returns>
    public bool SubstractDaysInDebt()
    {
        _daysInDebt--;
        // The clamp keeps the counter from going below zero or above the initial days, so repeated
        // calls after payoff keep returning true.
        _daysInDebt = Mathf.Clamp(_daysInDebt, 0, _initialDaysInDebt);
        return _daysInDebt <= 0;
    }
    /// <summary>
    /// This method checks if the daily contribute is less than the maximum allowed.
    ///This can prevent additional daily earned and mortgage expenses when the maximum is reached.
    /// </summary>
    /// <returns>Returns true if the daily contribute is less than the maximum allowed.</returns>
    public bool MaxContributeReached()
    {
        // Despite the name, this returns true while there is still room to contribute, i.e. the
        // maximum has not been reached.
        return _dailyContribute < maxDailyContribute;
    }
    /// <summary>
    /// Configures the exact same-day return projected by the UI.
    /// This value is used as the baseline for market-state modifiers.
    /// </summary>
    public void SetExpectedDailyEarned(int projectedDailyEarned)
    {
        // Negative projections are stored as 0; dailyEarned is kept equal to it and the gross
        // percentage is recomputed from the new baseline.
        expectedDailyEarned = Mathf.Max(0, projectedDailyEarned);
        dailyEarned = expectedDailyEarned;
        SetGrossPercentage();
    }
    public void AdjustExpectedDailyEarned(int delta)
    {
        // The delta is applied to the resolved baseline, so a zero expectedDailyEarned adjusts
        // from dailyEarned instead.
        SetExpectedDailyEarned(ResolveBaselineDailyEarned() + delta);
    }
    public void SetMarketState(InvestmentMarketState marketState)
    {
        _marketState = marketState;
        _marketStateInitialized = true;
    }
    public void SetMarketResilience(int resilience)
    {
        // A negative maxMarketResilience collapses the range to 0, so resilience is then always 0.
        _marketResilience = Mathf.Clamp(resilience, 0, Mathf.Max(0, maxMarketResilience));
        _marketResilienceInitialized = true;
    }
    public void AdjustMarketResilience(int delta)
    {
        SetMarketResilience(_marketResilience + delta);
    }
    public void StepMarketState(int direction)
    {
        if (direction == 0)
        {
            return;
        }
        // The clamp to 0..2 relies on Bear, Base and Bull being the enum values 0, 1 and 2 in that
        // order; stepping past an end stays at the end.
        int nextState = Mathf.Clamp((int)_marketState + direction, 0, 2);
        SetMarketState((InvestmentMarketState)nextState);
    }
    public void SetRandomSeed(int seed)
    {
        _randomSeed = seed;
    }
    public void InitializeMarketRuntime()
    {
        // A zero seed is treated as unset and gets derived from the npc name, or the item name, or
        // a fixed fallback; a hash that resolves to 0 becomes 1 so the seed is never left at 0.
        if (_randomSeed == 0)
        {
            var identityKey = npc != null ? npc.npcName : _itemName;
            // string.GetHashCode is not guaranteed stable across runtimes or processes, so a seed
            // derived here may differ between sessions unless it is saved.
            _randomSeed = Mathf.Abs((identityKey ?? "investment").GetHashCode());
            if (_randomSeed == 0)
            {
                _randomSeed = 1;
            }
        }
        // Each runtime value is initialized only once; later calls keep values already set by
        // SetMarketResilience or SetMarketState.
        if (!_marketResilienceInitialized)
        {
            _marketResilience = Mathf.Clamp(initialMarketResilience, 0, Mathf.Max(0, maxMarketResilience));
            _marketResilienceInitialized = true;
        }
        if (!_marketStateInitialized)
        {
            _marketState = defaultMarketState;
            _marketStateInitialized = true;
        }
    }

    public InvestmentNightlyResult ResolveNightlyReturn()
    {
        InitializeMarketRuntime();
        // The calculator works on snapshots; only the new market state and seed are copied back,
        // so the next night continues the random sequence.
        var result = InvestmentEconomyCalculator.ResolveNightlyReturn(InvestmentEconomyCalculator.CreateSpec(this), InvestmentEconomyCalculator.CreateState(this), mutateRuntimeState: true);
        _marketState = result.marketState;
        _randomSeed = result.randomSeed;
        return new InvestmentNightlyResult
        {
            expectedGrossReturn = result.expectedGrossReturn,
            actualGrossReturn = result.actualGrossReturn,
            contributionReturn = result.contributionReturn,
            varianceMultiplier = result.varianceMultiplier,
            marketState = result.marketState
        };
    }

    /// <summary>
    /// Estimates the nightly return without advancing the market state.
    /// </summary>
    public int GetProjectedReturnEstimate()
    {
        InitializeMarketRuntime();
        // Passing mutateRuntimeState false leaves the state unchanged, and the seed is not written
        // back, so repeated estimates return the same value.
        return InvestmentEconomyCalculator.ResolveNightlyReturn(InvestmentEconomyCalculator.CreateSpec(this), InvestmentEconomyCalculator.CreateState(this), mutateRuntimeState: false).expectedGrossReturn;
    }

    public int GetCurrentMarketMultiplierPercent()
    {
        InitializeMarketRuntime();
        switch (_marketState)
        {
            case InvestmentMarketState.Bear:
                return bearMultiplierPercent;
            case InvestmentMarketState.Bull:
                return bullMultiplierPercent;
            default:
                return baseMultiplierPercent;
        }
    }

    public string GetCurrentStateLabel()
    {
        InitializeMarketRuntime();
        switch (_marketState)
        {
            case InvestmentMarketState.Bear:
                return "BAJISTA";
            case InvestmentMarketState.Bull:
                return "ALCISTA";
            default:
                return "ESTABLE";
        }
    }

    /// <summary>
    /// Keeps UI code working on the deterministic same-day contribution value.
    /// </summary>
    public int GetContributionExpectedReturn()
    {
        return InvestmentEconomyCalculator.ResolveContributionReturn(InvestmentEconomyCalculator.CreateSpec(this), DailyContribute);
    }

    public int GetDailyEarnedContributed()
    {
        return GetProjectedReturnEstimate();
    }

    public int GetMortgagedExpense()
    {
        return mortgageExpense + DailyContribute;
    }

    public int GetSellValue()
    {
        return InvestmentEconomyCalculator.ResolveSellValue(InvestmentEconomyCalculator.CreateSpec(this), InvestmentEconomyCalculator.CreateState(this));
    }

    private float GetContributionEfficiencyMultiplier()
    {
        if (maxDailyContribute <= 0)
        {
            return 0f;
        }
        // Progress is the filled fraction of the daily maximum, clamped to 0..1; e.g. 50 of 100
        // gives 0.5, curved to about 0.55.
        float progress01 = Mathf.Clamp01((float)DailyContribute / maxDailyContribute);
        float curvedProgress = Mathf.Pow(progress01, 0.85f);
        // Efficiency falls from 1 at no contribution to 0.35 at full contribution, so each extra
        // coin yields less.
        return Mathf.Lerp(1f, MinimumContributionEfficiency, curvedProgress);
    }

    private float GetContributionProgressMultiplier()
    {
        if (maxDailyContribute <= 0)
        {
            return 0f;
        }
        float progress01 = Mathf.Clamp01((float)DailyContribute / maxDailyContribute);
        return Mathf.Pow(progress01, 0.85f);
    }

    private int ResolveBaselineDailyEarned()
    {
        // A positive expectedDailyEarned takes priority; otherwise dailyEarned is used, and the
        // result is never negative.
        var baselineDailyEarned = expectedDailyEarned > 0 ? expectedDailyEarned : dailyEarned;
        return Mathf.Max(0, baselineDailyEarned);
    }

    private int ResolveTargetTerminalDailyEarned()
    {
        var baselineDailyEarned = ResolveBaselineDailyEarned();
        // Without an explicit target, full funding adds max contribution times gross percentage
        // times 0.35; e.g. 1000 × 0.05 × 0.35 ≈ 18 over the baseline.
        var impliedTerminalDailyEarned = Mathf.RoundToInt(maxDailyContribute * GrossPercentage * MinimumContributionEfficiency);
        // targetTerminalDailyEarned counts only when it exceeds the baseline; 0 or a lower value
        // falls back to the implied figure.
        var targetDailyEarned = targetTerminalDailyEarned > baselineDailyEarned
            ? targetTerminalDailyEarned
            : baselineDailyEarned + impliedTerminalDailyEarned;
        return targetDailyEarned;
    }

    private float GetMarketStateMultiplier()
    {
        var percent = GetCurrentMarketMultiplierPercent();
        return Mathf.Max(0f, percent) / 100f;
    }

    private float GetVarianceMultiplier()
    {
        // Min and max are swapped if configured backwards, so the range is always ordered.
        int minVariance = Mathf.Min(varianceMinPercent, varianceMaxPercent);
        int maxVariance = Mathf.Max(varianceMinPercent, varianceMaxPercent);
        // Volatility widens both ends by a quarter of its percent; e.g. 40 adds 10, so 96..104
        // becomes 86..114.
        int volatilityHalfRange = Mathf.RoundToInt(VolatilityPercent * 0.25f);
        var effectiveMinVariance = minVariance - volatilityHalfRange;
        var effectiveMaxVariance = maxVariance + volatilityHalfRange;
        var variancePercent = Mathf.Lerp(effectiveMinVariance, effectiveMaxVariance, NextDeterministicFloat01());
        return Mathf.Max(0f, variancePercent) / 100f;
    }

    private void ApplyNightlyStateDrift()
    {
        // The roll consumes one step of the seeded sequence, so the order of draws affects every
        // later result.
        float roll = NextDeterministicFloat01() * 100f;
        switch (_marketState)
        {
            case InvestmentMarketState.Bear:
                if (roll <= GetBearToBaseChance())
                {
                    _marketState = InvestmentMarketState.Base;
                }
                break;
            case InvestmentMarketState.Bull:
                if (roll <= GetBullToBaseChance())
                {
                    _marketState = InvestmentMarketState.Base;
                }
                break;
            default:
                int baseToBearChance = GetBaseToBearChance();
                int baseToBullChance = GetBaseToBullChance();
                // Base uses one roll for both moves: up to the bear chance goes Bear, the next
                // bull-chance band goes Bull, the rest stays Base.
                if (roll <= baseToBearChance)
                {
                    _marketState = InvestmentMarketState.Bear;
                }
                else if (roll <= baseToBearChance + baseToBullChance)
                {
                    _marketState = InvestmentMarketState.Bull;
                }
                break;
        }
    }

    private int GetBaseToBearChance()
    {
        // Resilience lowers the chance to drop into Bear and raises the chances of leaving Bear
        // and entering Bull; each result is kept inside fixed bounds.
        return Mathf.Clamp(baseToBearChancePercent - (_marketResilience / 12) + GetVolatilityBaseDriftBonus(), 2, 45);
    }

    private int GetBaseToBullChance()
    {
        return Mathf.Clamp(baseToBullChancePercent + (_marketResilience / 15) + GetVolatilityBaseDriftBonus(), 2, 45);
    }

    private int GetBearToBaseChance()
    {
        return Mathf.Clamp(bearToBaseChancePercent + (_marketResilience / 6) + GetVolatilityReversionBonus(), 10, 75);
    }

    private int GetBullToBaseChance()
    {
        return Mathf.Clamp(bullToBaseChancePercent - (_marketResilience / 10) + GetVolatilityReversionBonus(), 4, 60);
    }

    private int GetVolatilityBaseDriftBonus()
    {
        return MarketRegimeVolatilityPercent / 10;
    }

    private int GetVolatilityReversionBonus()
    {
        return MarketRegimeVolatilityPercent / 15;
    }

    private float NextDeterministicFloat01()
    {
        if (_randomSeed == 0)
        {
            InitializeMarketRuntime();
        }
        const long multiplier = 1103515245;
        const long increment = 12345;
        const long mod = 2147483647;
        // A linear congruential step; masking with 2147483647 clears the sign bit, so the seed
        // stays non-negative and the result lies in 0..1.
        long next = (_randomSeed * multiplier + increment) & mod;
        _randomSeed = (int)next;
        return _randomSeed / 2147483647f;
    }
}

[Serializable]
public class InvestmentNightlyResult
{
    public int expectedGrossReturn;
    public int actualGrossReturn;
    public int contributionReturn;
    public float varianceMultiplier;
    public InvestmentMarketState marketState;
}
