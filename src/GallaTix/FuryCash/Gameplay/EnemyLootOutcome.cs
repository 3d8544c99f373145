namespace GallaTix.FuryCash.Gameplay
{
    /// <summary>
    /// Result of one loot roll of an enemy.
    /// </summary>
    public enum EnemyLootOutcome
    {
        CommonItem,
        RareItem,
        SingleCoin,
        CoinBundle,
        Nothing
    }
}
