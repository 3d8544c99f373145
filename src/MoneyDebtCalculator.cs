/*
 * Sums the daily installment owed on every mortgaged investment and counts down each one's debt
 * days. An investment goes back to Bought when its countdown reports that it is finished.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

[System.Serializable]
public class MoneyDebtCalculator
{
    protected int _totalDebt;
    protected int _creditInstallment;
    protected int _interestRate;
    protected int _percentageMultiplier;

    public MoneyDebtCalculator(int creditInstallment)
    { 
        _totalDebt = 0;
        _creditInstallment = creditInstallment;
        _interestRate = 1;
        _percentageMultiplier = 100;
    }
 
    public virtual void SetInterestRate(int interestRate)
    {
        _interestRate = interestRate;
    }

    public virtual int DebtCalculation(List<InvestData> investmentDebts)
    {
        _totalDebt = 0;

        foreach (var item in investmentDebts)
        {
            if (item.InvestState == InvestStates.Mortgaged)
            {
                var expensePrice = item.mortgageExpense;
                // Interest is a whole-number percentage computed with integer division, and the
                // total is then split over the installments. For example, an expense of 1000 at
                // rate 5 adds 50 of interest, and 1050 over 10 installments owes 105 per call,
                // with fractions dropped.
                var interestRateMultiplied = _percentageMultiplier > 0 ? (expensePrice * _interestRate) / _percentageMultiplier : expensePrice * _interestRate;
                var interestAmount = expensePrice + interestRateMultiplied;
                var debtAmount = _creditInstallment > 0 ? interestAmount / _creditInstallment : interestAmount;
                _totalDebt += debtAmount;
                // Every call advances the countdown, so running the calculation more than once per
                // period shortens the mortgage.
                SubstractDaysInDebt(item);
            }
        }

        return _totalDebt;
    }

    protected virtual void SubstractDaysInDebt(InvestData investment)
    {
        if (investment.SubstractDaysInDebt())
        {
            investment.SetInvesState(InvestStates.Bought);
        }
    }
}
