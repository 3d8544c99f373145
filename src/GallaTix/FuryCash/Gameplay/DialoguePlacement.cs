namespace GallaTix.FuryCash.Gameplay
{
    /// <summary>
    /// When a narrative dialogue line is shown relative to the damage phase.
    /// </summary>
    public enum DialoguePlacement
    {
        BeforeDamage,
        AfterDamage
    }
}
