/*
 * Serializable save records for one loan's balance, installments and counters, wrapped by
 * LoanSharkLoanData as its single activeLoan field.
 */
using System;
using UnityEngine;

[Serializable]
public class LoanSharkLoanSave
{
    public int principal;
    public int remainingBalance;
    public int installmentAmount;
    public int installmentsRemaining;
    public int missedPayments;
    public int daysActive;
    public int surpriseChargesApplied;
}

[Serializable]
public class LoanSharkLoanData
{
    public LoanSharkLoanSave activeLoan;
}
