/// <summary>
/// Kind of a bank transaction. The names are sent to the server as they are spelled.
/// </summary>
public enum TransactionBankTypes
{
    Investment,
    Scam,
    Performance,
    Debt,
    Mortgage,
    Sell,
    Contribute
}
