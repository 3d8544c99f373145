/// <summary>
/// Kind of an item transaction. The names are sent to the server as they are spelled.
/// </summary>
public enum TransactionTypes
{
    Consumables,
    Quest,
    Pickup,
    Merchants
}
