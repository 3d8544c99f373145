/// <summary>
/// Who took part in an item transaction. The names are sent to the server as they are spelled.
/// </summary>
public enum TransactionEntity
{
    Other,
    NPC,
    Chest,
    Trader,
    Orc,
    Enemy,
    Puzzle
}
