namespace GallaTix.FuryCash.Gameplay
{
    /// <summary>
    /// How an inflated price is rounded to a whole number.
    /// </summary>
    public enum InflationRoundingMode
    {
        Floor,
        Round,
        Ceil
    }
}
