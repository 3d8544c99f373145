namespace GallaTix.FuryCash.Handlers
{
    /// <summary>
    /// Whether a store is buying, selling or closed.
    /// </summary>
    public enum StoreType
    {
        None,
        Buy,
        Sell
    }
}
