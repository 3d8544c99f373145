namespace GallaTix.FuryCash.Gameplay
{
    /// <summary>
    /// States of the basic enemy AI.
    /// </summary>
    public enum EnemyState
    {
        Idle,
        Moving,
        Attacking,
        Damaged
    }
}
