namespace GallaTix.Common
{
    /// <summary>
    /// Kind of a player action. The names are sent to the server as they are spelled.
    /// </summary>
    public enum Types
    {
        Lifes,
        Fight
    }
}
