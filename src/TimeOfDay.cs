/// <summary>
/// Phases of the day clock, in the order they follow each other. Night is not member 0: the
/// handler starts its last phase at member 0, and a new day is counted when Night begins.
/// </summary>
public enum TimeOfDay
{
    Dawn,
    Day,
    Dusk,
    Night
}
