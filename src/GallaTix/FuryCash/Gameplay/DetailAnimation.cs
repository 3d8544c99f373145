namespace GallaTix.FuryCash.Gameplay
{
    /// <summary>
    /// Idle animation of an environment detail.
    /// </summary>
    public enum DetailAnimation
    {
        None,
        Rock,
        Jiggle,
        Bounce,
        Float,
        Pulse,
        Swing
    }
}
