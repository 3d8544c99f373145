namespace GallaTix.FuryCash.Gameplay
{
    /// <summary>
    /// Progress of a mission NPC. Saved as an int.
    /// </summary>
    public enum NPCState
    {
        FirstDialoge,
        WaitingForItemsToComplete,
        StandBy
    }
}
