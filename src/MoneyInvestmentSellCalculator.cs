/*
 * Returns an investment's sale price by asking the item itself.
 */
using UnityEngine;

[System.Serializable]
public class MoneyInvestmentSellCalculator
{
    public int CalculateInvestmentSellValue(InvestData item)
    {
        return item.GetSellValue();
    }
}
