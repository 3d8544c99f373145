namespace GallaTix.FuryCash.Gameplay.InventoryInteractions
{
    /// <summary>
    /// What an NPC offers the player.
    /// </summary>
    public enum NPCOfferType
    {
        BuyItem,
        SellItem,
        BuyInvestment,
        BuyProperty,
        UpgradeShoes,
        Repair
    }
}
