namespace GallaTix.FuryCash.Gameplay
{
    /// <summary>
    /// Something the player can use once by walking up to it and pressing the action (a chest, a
    /// mobile action button). Once used it stays used until Restart.
    /// </summary>
    public interface IInteractor
    {
        bool IsUsed { get; }

        void Interact();

        void Restart();
    }
}
