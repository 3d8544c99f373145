/*
 * Packs one Level 3 day's exchange-rate change, as before and after numbers and display strings,
 * and broadcasts it through MMEventManager.
 */
using MoreMountains.Tools;

public struct Level3ExchangeRateChangedEvent
{
    public int CurrentDay;
    public float PreviousRate;
    public float CurrentRate;
    public string PreviousDisplayValue;
    public string CurrentDisplayValue;

    /// <summary>
    /// A single shared instance is reused, so each Trigger overwrites every field before sending
    /// it.
    /// </summary>
    private static Level3ExchangeRateChangedEvent e;

    public static void Trigger(int currentDay, float previousRate, float currentRate, string previousDisplayValue, string currentDisplayValue)
    {
        e.CurrentDay = currentDay;
        e.PreviousRate = previousRate;
        e.CurrentRate = currentRate;
        e.PreviousDisplayValue = previousDisplayValue;
        e.CurrentDisplayValue = currentDisplayValue;
        MMEventManager.TriggerEvent(e);
    }
}
