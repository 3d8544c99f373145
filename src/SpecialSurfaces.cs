/// <summary>
/// Where a character stands relative to a special surface (stairs, ice).
/// </summary>
public enum SpecialSurfaces
{
    OutOfSurface,
    MovingOnSurface,
    StopMovingOnSurface
}
