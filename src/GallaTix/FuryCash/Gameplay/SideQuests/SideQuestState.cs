namespace GallaTix.FuryCash.Gameplay.SideQuests
{
    /// <summary>
    /// State of a side quest. Saved as an int; NotStarted is member 0, so an empty save means
    /// every quest is not started.
    /// </summary>
    public enum SideQuestState
    {
        NotStarted,
        Active,
        Completed
    }
}
