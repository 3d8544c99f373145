/*
 * Combines the debt and gross-return calculators into one daily net figure, where net is the
 * actual gross return minus the installments owed. Keeps its own filtered copy of the investments
 * and caches each component for the properties.
 */
using System.Collections.Generic;
using UnityEngine;

[System.Serializable]
public class MoneyPerformanceHandler
{
    protected MoneyDebtCalculator _moneyDebtCalculator;
    protected MoneyPerformanceCalculator _moneyPerformanceCalculator;
    protected List<InvestData> _investmentOnInventory;

    protected int _loanRate;
    protected int _netPerformance;
    protected int _grossReturn;
    protected int _expectedGrossReturn;
    protected int _contributionReturn;
    protected int _dailyDebt;    

    public List<InvestData> InvestmentOnInventory => _investmentOnInventory;
    public int GrossReturn => _grossReturn;
    public int ExpectedGrossReturn => _expectedGrossReturn;
    public int ContributionReturn => _contributionReturn;
    public int DailyDebt  => _dailyDebt;
    public int NetPerformance => _netPerformance;

    public MoneyPerformanceHandler(int loanInstallment)
    {
        _moneyDebtCalculator = new MoneyDebtCalculator(loanInstallment);
        _moneyPerformanceCalculator = new MoneyPerformanceCalculator();
    }

    public virtual void SetDebtParameters(int loanRate)
    {
        _loanRate = loanRate;
    }

    /// <summary>
    /// Applies the loan rate from SetDebtParameters, so that rate must be set first. Debt runs
    /// before gross returns, and both Bought and Mortgaged items count as earning, so an item freed
    /// from its mortgage in the debt step still earns this night. For example, a gross return of
    /// 300 and a debt of 105 give a net of 195.
    /// </summary>
    public virtual int CalculateNetPerformance(List<InvestData> investmentOnInventory)
    {
        SetInvestmentData(investmentOnInventory);
        _moneyDebtCalculator.SetInterestRate(_loanRate);
        
        _dailyDebt = _moneyDebtCalculator.DebtCalculation(_investmentOnInventory);
        InvestmentPerformanceBreakdown performanceBreakdown = _moneyPerformanceCalculator.GrossPerformance(_investmentOnInventory);

        _expectedGrossReturn = performanceBreakdown.expectedGrossReturn;
        _grossReturn = performanceBreakdown.actualGrossReturn;
        _contributionReturn = performanceBreakdown.contributionReturn;
        _netPerformance = _grossReturn - _dailyDebt;

        return _netPerformance;
    }

    /// <summary>
    /// Reuses one list, clearing it and copying only the non-null entries, so the caller's list is
    /// never modified and null slots are dropped.
    /// </summary>
    public virtual void SetInvestmentData(List<InvestData> investmentOnInventory)
    {
        if (_investmentOnInventory == null)
        {
            _investmentOnInventory = new List<InvestData>();
        } 

        _investmentOnInventory.Clear();

        foreach (var item in investmentOnInventory)
        {
            if (item != null)
            {
                _investmentOnInventory.Add(item);
            }
        }
    }
}
