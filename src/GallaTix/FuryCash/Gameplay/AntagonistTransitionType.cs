namespace GallaTix.FuryCash.Gameplay
{
    /// <summary>
    /// How the antagonist of a narrative sequence appears and leaves. FadeIn is member 0, the
    /// default exit.
    /// </summary>
    public enum AntagonistTransitionType
    {
        FadeIn,
        DescendFromAbove
    }
}
