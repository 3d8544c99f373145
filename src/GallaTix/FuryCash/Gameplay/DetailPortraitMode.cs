namespace GallaTix.FuryCash.Gameplay
{
    /// <summary>
    /// Where an environment detail takes its speaker portrait from: its own sprite, or the
    /// player character's gender portrait.
    /// </summary>
    public enum DetailPortraitMode
    {
        Custom,
        CashGender
    }
}
