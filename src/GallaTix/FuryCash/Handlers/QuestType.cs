namespace GallaTix.FuryCash.Handlers
{
    /// <summary>
    /// Category of a quest.
    /// </summary>
    public enum QuestType
    {
        Main,
        Side
    }
}
