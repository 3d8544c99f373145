namespace GallaTix.FuryCash.Gameplay
{
    /// <summary>
    /// Looping animation that TransformAnimator plays.
    /// </summary>
    public enum TransformAnimationType
    {
        None,
        Sway,
        Float,
        Spin,
        Bob,
        Pulse,
        Swing,
        Drift,
        Breathe,
        Wobble
    }
}
