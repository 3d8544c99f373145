/// <summary>
/// Stages of a countdown raised through TimeCounterEvent.
/// </summary>
public enum TimeCounterTypes
{
    TimerStarted,
    TimerUpdated,
    TimerEnded
}
