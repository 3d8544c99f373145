/*
 * Defines the event payloads raised through MMEventManager for UI elements, sliders, time
 * counters, bank transactions, quests, drop values, time of day and investment messages. Each
 * struct keeps one static instance. Its Trigger method overwrites that instance and passes it to
 * MMEventManager.TriggerEvent, and because these are structs, listeners receive a copy. The
 * constructors build standalone values; Trigger does not use them.
 */
using MoreMountains.Tools;
using UnityEngine;

public struct UIEvent
{
    public UIEventTypes EventType;
    public BaseElementInteractable EventSender;
    /// <summary>
    /// Reused by every Trigger call; both fields are overwritten each time, so nothing from an
    /// earlier call carries over.
    /// </summary>
    static UIEvent e;

    public UIEvent(UIEventTypes eventType, BaseElementInteractable sender)
    {
        EventType = eventType;
        EventSender = sender;
    }

    public static void Trigger(UIEventTypes eventType, BaseElementInteractable sender)
    {
        e.EventType = eventType;
        e.EventSender = sender;
        // Listeners registered for UIEvent receive the event type and sender that were just
        // assigned.
        MMEventManager.TriggerEvent(e);
    }
}
public struct SliderUIEvent
{
    public float Value;
    public BaseElementInteractable EventSender;
    /// <summary>
    /// Same reuse pattern as UIEvent: Trigger rewrites this value and sends it.
    /// </summary>
    static SliderUIEvent e;

    public SliderUIEvent(float value, BaseElementInteractable sender)
    {
        Value = value;
        EventSender = sender;
    }

    public static void Trigger(float value, BaseElementInteractable sender)
    {
        e.Value = value;
        e.EventSender = sender;
        // The slider value is sent as a float, with no clamping or rounding applied here.
        MMEventManager.TriggerEvent(e);
    }
}
public struct TimeCounterEvent
{
    public TimeCounterTypes EventType;
    public float CurrentTime;
    /// <summary>
    /// Reused instance carrying the counter type and current time.
    /// </summary>
    static TimeCounterEvent e;

    public TimeCounterEvent(TimeCounterTypes eventType, float currentTime)
    {
        EventType = eventType;
        CurrentTime = currentTime;
    }

    public static void Trigger(TimeCounterTypes eventType, float currentTime)
    {
        e.EventType = eventType;
        e.CurrentTime = currentTime;
        MMEventManager.TriggerEvent(e);
    }
}
public struct BankEvent
{
    public BankTransactionsTypes EventType;
    public InvestData EventItem;
    /// <summary>
    /// Reused instance; EventItem holds the InvestData reference as it was passed in.
    /// </summary>
    static BankEvent e;

    public BankEvent(BankTransactionsTypes eventType, InvestData item)
    {
        EventType = eventType;
        EventItem = item;
    }

    public static void Trigger(BankTransactionsTypes eventType, InvestData item)
    {
        e.EventType = eventType;
        e.EventItem = item;
        MMEventManager.TriggerEvent(e);
    }
}
public struct QuestEvent
{
    /// <summary>
    /// The event type is the Dialogue System's QuestState, so quest listeners switch on that enum.
    /// </summary>
    public PixelCrushers.DialogueSystem.QuestState EventType;
    public string QuestName;
    /// <summary>
    /// Reused instance; QuestName is passed through unchanged, including null.
    /// </summary>
    static QuestEvent e;

    public QuestEvent(PixelCrushers.DialogueSystem.QuestState eventType, string questName)
    {
        EventType = eventType;
        QuestName = questName;
    }

    public static void Trigger(PixelCrushers.DialogueSystem.QuestState eventType, string questName)
    {
        e.EventType = eventType;
        e.QuestName = questName;
        MMEventManager.TriggerEvent(e);
    }
}
public struct DropValuEvent
{
    public DropValueTypes EventType;
    public float CurrentValue;
    /// <summary>
    /// Reused instance carrying the drop type and current value.
    /// </summary>
    static DropValuEvent e;

    public DropValuEvent(DropValueTypes eventType, float currentValue)
    {
        EventType = eventType;
        CurrentValue = currentValue;
    }

    public static void Trigger(DropValueTypes eventType, float currentValue)
    {
        e.EventType = eventType;
        e.CurrentValue = currentValue;
        MMEventManager.TriggerEvent(e);
    }
}
public struct TimeOfDayEvent
{
    public TimeOfDay EventType;
    public int CurrentDay;
    /// <summary>
    /// Reused instance; CurrentDay is sent as given, without range checks.
    /// </summary>
    static TimeOfDayEvent e;

    public TimeOfDayEvent(TimeOfDay eventType, int currentDay)
    {
        EventType = eventType;
        CurrentDay = currentDay;
    }

    public static void Trigger(TimeOfDay eventType, int currentDay)
    {
        e.EventType = eventType;
        e.CurrentDay = currentDay;
        MMEventManager.TriggerEvent(e);
    }
}
public struct InvestmentMessageEvent
{
    public string Message;
    public Sprite Icon;
    /// <summary>
    /// Reused instance pairing a message string with an optional icon sprite.
    /// </summary>
    static InvestmentMessageEvent e;

    public InvestmentMessageEvent(string message, Sprite icon)
    {
        Message = message;
        Icon = icon;
    }

    public static void Trigger(string message, Sprite icon)
    {
        e.Message = message;
        e.Icon = icon;
        MMEventManager.TriggerEvent(e);
    }
}
