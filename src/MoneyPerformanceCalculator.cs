/*
 * Adds up one night's expected, actual and contribution returns across every investment that is
 * bought or mortgaged; all other investments contribute nothing.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

[System.Serializable]
public class InvestmentPerformanceBreakdown
{
    public int expectedGrossReturn;
    public int actualGrossReturn;
    public int contributionReturn;
}

[System.Serializable]
public class MoneyPerformanceCalculator
{
    protected InvestmentPerformanceBreakdown _breakdown;

    public MoneyPerformanceCalculator()
    {
        _breakdown = new InvestmentPerformanceBreakdown();
    }

    /// <summary>
    /// The same breakdown object is zeroed and returned on each call, so a result kept from an
    /// earlier call is overwritten by the next one. ResolveNightlyReturn is called once for each
    /// counted item.
    /// </summary>
    public virtual InvestmentPerformanceBreakdown GrossPerformance(List<InvestData> investmentPerformance)
    {
        _breakdown.expectedGrossReturn = 0;
        _breakdown.actualGrossReturn = 0;
        _breakdown.contributionReturn = 0;

        foreach (var item in investmentPerformance)
        {
            if (item.InvestState == InvestStates.Bought || item.InvestState == InvestStates.Mortgaged)
            {
                var nightlyResult = item.ResolveNightlyReturn();
                _breakdown.expectedGrossReturn += nightlyResult.expectedGrossReturn;
                _breakdown.actualGrossReturn += nightlyResult.actualGrossReturn;
                _breakdown.contributionReturn += nightlyResult.contributionReturn;
            }
        }

        return _breakdown;
    }
}
