/*
 * Computes the daily money figures for investments on top of an InvestmentsStorage on the same
 * GameObject. Initialize builds the performance handler, loan-rate calculator and sell calculator
 * from settings, and it must run before DailyEarnedCalculation or NetPerformance, which use them.
 * DailyEarnedCalculation turns quest progress into a loan rate, runs the handler over all stored
 * investments, and caches the earned, gross, expected and debt values. The properties return those
 * cached values until the next run.
 */
using System.Collections.Generic;
using UnityEngine;

public class MoneyInvestmentManager : MonoBehaviour
{
    protected MoneyPerformanceHandler _moneyPerformanceHandler;
    protected MoneyLoanRateCalculator _moneyLoanRateCalculator;
    protected MoneyInvestmentSellCalculator _moneyInvestmentSellCalculator;
    protected InvestmentsStorage _investmentsStorage;

    protected int _loanInstallments;
    protected int _dialyEarned;
    protected int _loanRate;
    protected int _expectedGrossReturn;
    protected int _actualGrossReturn;
    protected int _dailyDebt;

    /// <summary>
    /// TotalDailyEarned and DailyEarned both return the cached net result of the last
    /// DailyEarnedCalculation.
    /// </summary>
    public int TotalDailyEarned => GetDailyEarned();
    public int DailyEarned => _dialyEarned;
    public int LoanRate => GetLoanRate();
    public int NetPerformance => GetNetPerformance();
    public int DailyDebt => GetDailyDebt();
    public int ExpectedGrossReturn => _expectedGrossReturn;
    public int ActualGrossReturn => _actualGrossReturn;
    public InvestStorageSerializable DataStored => _investmentsStorage.InvestStorage;

    protected virtual void Awake()
    {
        _investmentsStorage = GetComponent<InvestmentsStorage>();
    }

    public virtual void Initialize(InvestSettingsSO settings)
    {
        _moneyPerformanceHandler = new MoneyPerformanceHandler(settings.loanInstallments);
        _moneyLoanRateCalculator = new MoneyLoanRateCalculator(settings);
        _moneyInvestmentSellCalculator = new MoneyInvestmentSellCalculator();

        _loanInstallments = settings.loanInstallments;
        _dialyEarned = 0;
        _loanRate = 0;
        _expectedGrossReturn = 0;
        _actualGrossReturn = 0;
        _dailyDebt = 0;

        // Seeds the handler with the current investments; DailyEarnedCalculation passes in a fresh
        // list on each run anyway.
        List<InvestData> result = new();

        foreach (var item in _investmentsStorage.InvestDataMap)
        {
            result.Add(item.Value);
        }

        _moneyPerformanceHandler.SetInvestmentData(result);
    }

    public virtual void SetInvestmentState(NPCInvestSO npc, InvestStates state)
    {
        // Passes the installment count stored by Initialize along with the new state.
        _investmentsStorage.SetInvestmentState(npc, state, _loanInstallments);
    }

    public virtual void SetTotalInvestment(int totalInvest)
    {
        _investmentsStorage.SetTotalInvestment(totalInvest);
    }

    public virtual void DailyEarnedCalculation(int progress, int currentMoney)
    {
        List<InvestData> copy = new();

        foreach (var item in _investmentsStorage.InvestDataMap.Values)
        {
            copy.Add(item);
        }

        // The rate goes into the handler before the calculation because the debt step reads it.
        // The calculation also advances mortgage countdowns, so it should run only once per day.
        _loanRate = _moneyLoanRateCalculator.CalculateLoanRate(progress);
        _moneyPerformanceHandler.SetDebtParameters(_loanRate);

        _dialyEarned = _moneyPerformanceHandler.CalculateNetPerformance(copy);
        _expectedGrossReturn = _moneyPerformanceHandler.ExpectedGrossReturn;
        _actualGrossReturn = _moneyPerformanceHandler.GrossReturn;
        _dailyDebt = _moneyPerformanceHandler.DailyDebt;
    }

    public virtual List<InvestData> DisplayCurrentInvestments()
    {
        return _investmentsStorage.DisplayCurrentInvestments();
    }

    public virtual int InvestmentSoldCalculator(InvestData data)
    {
        return _moneyInvestmentSellCalculator.CalculateInvestmentSellValue(data);
    }

    public virtual InvestData GetStarterInvestment(bool activeOnly = false)
    {
        return _investmentsStorage.GetStarterInvestment(activeOnly);
    }

    protected virtual int GetDailyEarned()
    { 
        return _dialyEarned;
    }

    protected virtual int GetLoanRate()
    {
        return _loanRate;
    }

    protected int GetNetPerformance()
    {
        return _moneyPerformanceHandler.NetPerformance;
    }

    protected int GetDailyDebt()
    {
        return _dailyDebt;
    }
}
