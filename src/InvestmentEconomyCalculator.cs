/*
 * Static economy math for investments, with no Unity objects beyond Mathf. CreateSpec copies
 * configuration from an InvestData into a spec, clamping the sell percentages, and CreateState
 * snapshots contribution, market state, resilience and seed. ResolveNightlyReturn splits the
 * contribution return into a market-exposed part and a stable part, scales baseline plus exposed
 * part by the market-state multiplier and a seeded variance, and adds the stable part back.
 * Randomness comes from a deterministic generator threaded through a ref seed, so equal inputs
 * give equal results, and the advanced seed is handed back in the result for the caller to keep.
 * ResolveSellValue prices a sale from sellValue, contribution recovery and a yield premium, scaled
 * by the state's sell multiplier.
 */
using UnityEngine;

public static class InvestmentEconomyCalculator
{
    /// <summary>
    /// Efficiency floor for large contributions, and also the share of a full contribution's return
    /// added as a reserve when no explicit terminal target is set.
    /// </summary>
    public const float MinimumContributionEfficiency = 0.35f;

    /// <summary>
    /// Only the sell fields are sanitised here: recovery is clamped to 0–150, premium to 0–300, and
    /// sell multipliers to at least 0; every other field is copied unchanged.
    /// </summary>
    public static InvestmentEconomySpec CreateSpec(InvestData investment)
    {
        return new InvestmentEconomySpec
        {
            investMoney = investment.investMoney,
            sellValue = investment.sellValue,
            dailyEarned = investment.dailyEarned,
            expectedDailyEarned = investment.expectedDailyEarned,
            maxDailyContribute = investment.maxDailyContribute,
            targetTerminalDailyEarned = investment.targetTerminalDailyEarned,
            contributionMarketExposurePercent = investment.ContributionMarketExposurePercent,
            defaultMarketState = investment.defaultMarketState,
            bearMultiplierPercent = investment.bearMultiplierPercent,
            baseMultiplierPercent = investment.baseMultiplierPercent,
            bullMultiplierPercent = investment.bullMultiplierPercent,
            varianceMinPercent = investment.varianceMinPercent,
            varianceMaxPercent = investment.varianceMaxPercent,
            volatilityPercent = investment.VolatilityPercent,
            marketRegimeVolatilityPercent = investment.MarketRegimeVolatilityPercent,
            contributionSellRecoveryPercent = Mathf.Clamp(investment.contributionSellRecoveryPercent, 0, 150),
            sellYieldPremiumPercent = Mathf.Clamp(investment.sellYieldPremiumPercent, 0, 300),
            bearSellMultiplierPercent = Mathf.Max(0, investment.bearSellMultiplierPercent),
            baseSellMultiplierPercent = Mathf.Max(0, investment.baseSellMultiplierPercent),
            bullSellMultiplierPercent = Mathf.Max(0, investment.bullSellMultiplierPercent),
            baseToBearChancePercent = investment.baseToBearChancePercent,
            baseToBullChancePercent = investment.baseToBullChancePercent,
            bearToBaseChancePercent = investment.bearToBaseChancePercent,
            bullToBaseChancePercent = investment.bullToBaseChancePercent,
            initialMarketResilience = investment.initialMarketResilience,
            maxMarketResilience = investment.maxMarketResilience
        };
    }

    public static InvestmentEconomyState CreateState(InvestData investment)
    {
        return new InvestmentEconomyState
        {
            dailyContribute = investment.DailyContribute,
            marketState = investment.MarketState,
            marketResilience = investment.MarketResilience,
            randomSeed = investment.RandomSeed
        };
    }

    /// <summary>
    /// expectedDailyEarned wins when positive, otherwise dailyEarned is used, and a negative result
    /// becomes 0.
    /// </summary>
    public static int ResolveBaselineDailyEarned(InvestmentEconomySpec spec)
    {
        int baseline = spec.expectedDailyEarned > 0
            ? spec.expectedDailyEarned
            : spec.dailyEarned;
        return Mathf.Max(0, baseline);
    }

    /// <summary>
    /// An explicit target is used only when it exceeds the baseline. Otherwise the reserve is a
    /// full contribution's return at the baseline rate and minimum efficiency: baseline 50 and
    /// investMoney 1000 give a rate of 0.05, and maxDailyContribute 400 adds 400*0.05*0.35 = 7, so
    /// the result is 57. A non-positive investMoney makes the rate 1.
    /// </summary>
    public static int ResolveTargetTerminalDailyEarned(InvestmentEconomySpec spec)
    {
        int baseline = ResolveBaselineDailyEarned(spec);
        if (spec.targetTerminalDailyEarned > baseline)
        {
            return spec.targetTerminalDailyEarned;
        }

        float baselineReturnRate = spec.investMoney > 0
            ? baseline / (float)spec.investMoney
            : 1f;
        int injectedReserve = Mathf.RoundToInt(Mathf.Max(0, spec.maxDailyContribute) *
                                                baselineReturnRate *
                                                MinimumContributionEfficiency);
        return baseline + injectedReserve;
    }

    /// <summary>
    /// With an explicit target above baseline and a positive max contribution, the gap is scaled by
    /// progress^0.85: baseline 50, target 80, max 100 and contribute 50 give 30*0.555, which rounds
    /// to 17. Otherwise the contribution earns at the baseline rate times an efficiency falling
    /// from 1 to 0.35, and a max of 0 or less yields 0.
    /// </summary>
    public static int ResolveContributionReturn(InvestmentEconomySpec spec, int dailyContribute)
    {
        int baseline = ResolveBaselineDailyEarned(spec);
        int targetTerminal = ResolveTargetTerminalDailyEarned(spec);
        if (spec.targetTerminalDailyEarned > baseline && spec.maxDailyContribute > 0)
        {
            return Mathf.RoundToInt((targetTerminal - baseline) *
                GetContributionProgressMultiplier(spec, dailyContribute));
        }

        float baselineReturnRate = spec.investMoney > 0
            ? baseline / (float)spec.investMoney
            : 1f;
        return Mathf.RoundToInt(dailyContribute *
                                baselineReturnRate *
                                GetContributionEfficiencyMultiplier(spec, dailyContribute));
    }

    public static InvestmentEconomyResult ResolveNightlyReturn(
        InvestmentEconomySpec spec,
        InvestmentEconomyState state,
        bool mutateRuntimeState)
    {
        // Resilience is clamped to 0..maxMarketResilience before it feeds the transition chances,
        // and a zero seed is replaced by 1 before any draw.
        state.marketResilience = ClampMarketResilience(spec, state.marketResilience);
        if (state.randomSeed == 0)
        {
            state.randomSeed = 1;
        }

        // Only when mutating does the market state advance, consuming one random draw; a preview
        // keeps the current state, but the variance draw below still happens in both cases.
        InvestmentMarketState effectiveMarketState = mutateRuntimeState
            ? ResolveNextMarketState(spec, state.marketState, state.marketResilience, ref state.randomSeed)
            : state.marketState;

        int baselineDailyEarned = ResolveBaselineDailyEarned(spec);
        int contributionReturn = ResolveContributionReturn(spec, state.dailyContribute);
        // Exposure is clamped to 0–100. A contribution return of 20 at 25% exposure splits into 5
        // exposed and 15 stable.
        int contributionMarketExposurePercent = Mathf.Clamp(spec.contributionMarketExposurePercent, 0, 100);
        int exposedContributionReturn = Mathf.RoundToInt(contributionReturn *
                                                         (contributionMarketExposurePercent / 100f));
        int stableContributionReturn = Mathf.Max(0, contributionReturn - exposedContributionReturn);
        int exposedBaseReturn = baselineDailyEarned + exposedContributionReturn;
        float marketStateMultiplier = GetMarketStateMultiplier(spec, effectiveMarketState);
        // Continuing: baseline 50 plus 5 exposed is 55, and a bull multiplier of 120% gives 66;
        // variance 0.9 gives 59. Expected gross is 66+15 = 81 and actual gross is 59+15 = 74, and
        // both are floored at 0.
        int previewExpectedReturn = Mathf.RoundToInt(exposedBaseReturn * marketStateMultiplier);
        float varianceMultiplier = GetVarianceMultiplier(spec, ref state.randomSeed);
        int exposedActualReturn = Mathf.RoundToInt(previewExpectedReturn * varianceMultiplier);
        int expectedGrossReturn = Mathf.Max(0, previewExpectedReturn + stableContributionReturn);
        int actualGrossReturn = Mathf.Max(0, exposedActualReturn + stableContributionReturn);

        return new InvestmentEconomyResult
        {
            expectedGrossReturn = expectedGrossReturn,
            actualGrossReturn = actualGrossReturn,
            contributionReturn = contributionReturn,
            stableContributionReturn = stableContributionReturn,
            exposedContributionReturn = exposedContributionReturn,
            varianceMultiplier = varianceMultiplier,
            marketState = effectiveMarketState,
            randomSeed = state.randomSeed
        };
    }

    /// <summary>
    /// Recovery uses the contribution floored at 0, while the return uses the raw value. Example:
    /// sellValue 500, contribution 100 at 50% recovery adds 50, a return of 20 at 100% premium adds
    /// 20, and the total of 570 at a bear sell multiplier of 80% gives 456.
    /// </summary>
    public static int ResolveSellValue(InvestmentEconomySpec spec, InvestmentEconomyState state)
    {
        int dailyContribute = Mathf.Max(0, state.dailyContribute);
        int contributionReturn = ResolveContributionReturn(spec, state.dailyContribute);
        int contributionRecovery = Mathf.RoundToInt(dailyContribute *
                                                    Mathf.Clamp(spec.contributionSellRecoveryPercent, 0, 150) /
                                                    100f);
        int contributionYieldPremium = Mathf.RoundToInt(contributionReturn *
                                                        Mathf.Clamp(spec.sellYieldPremiumPercent, 0, 300) /
                                                        100f);
        return Mathf.RoundToInt(Mathf.Max(0, spec.sellValue + contributionRecovery + contributionYieldPremium) *
                                GetSellMarketMultiplier(spec, state.marketState));
    }

    /// <summary>
    /// Any state other than Bear or Bull, including Base, uses the base sell percent.
    /// </summary>
    public static int GetSellMultiplierPercent(InvestmentEconomySpec spec, InvestmentMarketState marketState)
    {
        switch (marketState)
        {
            case InvestmentMarketState.Bear:
                return spec.bearSellMultiplierPercent;
            case InvestmentMarketState.Bull:
                return spec.bullSellMultiplierPercent;
            default:
                return spec.baseSellMultiplierPercent;
        }
    }

    public static float GetSellMarketMultiplier(InvestmentEconomySpec spec, InvestmentMarketState marketState)
    {
        // Negative percents count as 0; 100 maps to a factor of 1.
        return Mathf.Max(0f, GetSellMultiplierPercent(spec, marketState)) / 100f;
    }

    public static int GetMarketMultiplierPercent(InvestmentEconomySpec spec, InvestmentMarketState marketState)
    {
        switch (marketState)
        {
            case InvestmentMarketState.Bear:
                return spec.bearMultiplierPercent;
            case InvestmentMarketState.Bull:
                return spec.bullMultiplierPercent;
            default:
                return spec.baseMultiplierPercent;
        }
    }

    public static float GetMarketStateMultiplier(InvestmentEconomySpec spec, InvestmentMarketState marketState)
    {
        return Mathf.Max(0f, GetMarketMultiplierPercent(spec, marketState)) / 100f;
    }

    /// <summary>
    /// Base-to-Bear chance drops by 1 per 12 resilience (integer division) and rises with the
    /// regime-volatility bonus, clamped to 2–45. For example, 20 with resilience 60 and volatility
    /// 50 gives 20-5+5 = 20.
    /// </summary>
    public static int GetBaseToBearChance(InvestmentEconomySpec spec, int marketResilience)
    {
        return Mathf.Clamp(
            spec.baseToBearChancePercent -
                (marketResilience / 12) +
                GetVolatilityBaseDriftBonus(spec),
            2,
            45);
    }

    /// <summary>
    /// Both leave-Base chances cap at 45, so together they stay at or below 90 and Base always
    /// keeps at least a 10% chance to remain.
    /// </summary>
    public static int GetBaseToBullChance(InvestmentEconomySpec spec, int marketResilience)
    {
        return Mathf.Clamp(
            spec.baseToBullChancePercent +
                (marketResilience / 15) +
                GetVolatilityBaseDriftBonus(spec),
            2,
            45);
    }

    /// <summary>
    /// Resilience speeds recovery from Bear by 1 point per 6, clamped to 10–75.
    /// </summary>
    public static int GetBearToBaseChance(InvestmentEconomySpec spec, int marketResilience)
    {
        return Mathf.Clamp(
            spec.bearToBaseChancePercent +
                (marketResilience / 6) +
                GetVolatilityReversionBonus(spec),
            10,
            75);
    }

    /// <summary>
    /// Resilience lowers the chance of leaving Bull by 1 point per 10, clamped to 4–60.
    /// </summary>
    public static int GetBullToBaseChance(InvestmentEconomySpec spec, int marketResilience)
    {
        return Mathf.Clamp(
            spec.bullToBaseChancePercent -
                (marketResilience / 10) +
                GetVolatilityReversionBonus(spec),
            4,
            60);
    }

    private static InvestmentMarketState ResolveNextMarketState(
        InvestmentEconomySpec spec,
        InvestmentMarketState marketState,
        int marketResilience,
        ref int randomSeed)
    {
        // One draw on a 0–100 scale decides the transition. Bear and Bull return to Base when the
        // draw is at or below their chance. Base uses stacked bands: with toBear 20 and toBull 15,
        // a draw of 30 falls in 20–35 and gives Bull, while a draw above 35 stays Base.
        float baseDrift = NextDeterministicFloat01(ref randomSeed) * 100f;
        switch (marketState)
        {
            case InvestmentMarketState.Bear:
                return baseDrift <= GetBearToBaseChance(spec, marketResilience)
                    ? InvestmentMarketState.Base
                    : marketState;
            case InvestmentMarketState.Bull:
                return baseDrift <= GetBullToBaseChance(spec, marketResilience)
                    ? InvestmentMarketState.Base
                    : marketState;
            default:
                int toBear = GetBaseToBearChance(spec, marketResilience);
                int toBull = GetBaseToBullChance(spec, marketResilience);
                if (baseDrift <= toBear)
                {
                    return InvestmentMarketState.Bear;
                }

                return baseDrift <= toBear + toBull
                    ? InvestmentMarketState.Bull
                    : marketState;
        }
    }

    private static float GetVarianceMultiplier(InvestmentEconomySpec spec, ref int randomSeed)
    {
        // Bounds are swapped if reversed, then widened on each side by a quarter of volatility
        // (clamped to 0–100). Min 90, max 110 and volatility 40 give 80..120, and a draw of 0.25
        // gives 90%, i.e. 0.9; a negative percent becomes 0.
        int lowPercent = Mathf.Min(spec.varianceMinPercent, spec.varianceMaxPercent);
        int highPercent = Mathf.Max(spec.varianceMinPercent, spec.varianceMaxPercent);
        int volatilityPercent = Mathf.RoundToInt(Mathf.Clamp(spec.volatilityPercent, 0, 100) * 0.25f);
        int volatilityLow = lowPercent - volatilityPercent;
        int volatilityHigh = highPercent + volatilityPercent;
        float variancePercent = Mathf.Lerp(volatilityLow,
                                           volatilityHigh,
                                           NextDeterministicFloat01(ref randomSeed));
        return Mathf.Max(0f, variancePercent) / 100f;
    }

    /// <summary>
    /// Progress is the contribution share of the max, clamped to 0..1 and raised to 0.85;
    /// efficiency then falls from 1 with no contribution to 0.35 at the max.
    /// </summary>
    private static float GetContributionEfficiencyMultiplier(InvestmentEconomySpec spec, int dailyContribute)
    {
        if (spec.maxDailyContribute <= 0)
        {
            return 0f;
        }

        float progress = Mathf.Pow(Mathf.Clamp01(dailyContribute / (float)spec.maxDailyContribute), 0.85f);
        return Mathf.Lerp(1f, MinimumContributionEfficiency, progress);
    }

    private static float GetContributionProgressMultiplier(InvestmentEconomySpec spec, int dailyContribute)
    {
        if (spec.maxDailyContribute <= 0)
        {
            return 0f;
        }

        return Mathf.Pow(Mathf.Clamp01(dailyContribute / (float)spec.maxDailyContribute), 0.85f);
    }

    private static int ClampMarketResilience(InvestmentEconomySpec spec, int marketResilience)
    {
        // A negative max collapses the allowed range to exactly 0.
        return Mathf.Clamp(marketResilience, 0, Mathf.Max(0, spec.maxMarketResilience));
    }

    private static int GetVolatilityBaseDriftBonus(InvestmentEconomySpec spec)
    {
        // Volatility from 0 to 100 adds 0–10 points to both leave-Base chances, while the
        // reversion bonus below adds 0–6 to the return-to-Base chances.
        return Mathf.Clamp(spec.marketRegimeVolatilityPercent, 0, 100) / 10;
    }

    private static int GetVolatilityReversionBonus(InvestmentEconomySpec spec)
    {
        return Mathf.Clamp(spec.marketRegimeVolatilityPercent, 0, 100) / 15;
    }

    /// <summary>
    /// Linear congruential step computed in long, which cannot overflow for any int seed. The &amp;
    /// keeps the low 31 bits, so the stored seed is never negative and the returned value lies
    /// between 0 and 1. Each call advances the caller's seed through ref.
    /// </summary>
    private static float NextDeterministicFloat01(ref int randomSeed)
    {
        unchecked
        {
            const long multiplier = 1103515245L;
            const long increment = 12345L;
            const long modulus = 2147483647L;
            long next = (randomSeed * multiplier + increment) & modulus;
            randomSeed = (int)next;
            return randomSeed / (float)modulus;
        }
    }
}
