namespace GallaTix.FuryCash.Entities
{
    /// <summary>
    /// Progress of a mission. Saved as an int; NotStarted is member 0, so a mission never started
    /// is not resumed as in progress.
    /// </summary>
    public enum MissionStatus
    {
        NotStarted,
        InProgress,
        Completed
    }
}
