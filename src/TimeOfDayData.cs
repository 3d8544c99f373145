/// <summary>
/// Serializable record of a saved time value, its saved flag and the current phase.
/// </summary>
[System.Serializable]
public class TimeOfDayData {
    public float currentTimeSaved;
    public bool timeSaved;
    public TimeOfDay currentTime;
}
