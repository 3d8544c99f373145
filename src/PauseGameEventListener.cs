using System;
using MoreMountains.Tools;
using MoreMountains.TopDownEngine;
using UnityEngine;
using UnityEngine.SceneManagement;

/// <summary>
/// Times how long the game stays paused or the inventory stays open and posts each span to the
/// backend as a "Breaks" record.
/// </summary>
public class PauseGameEventListener : MonoBehaviour, MMEventListener<MMGameEvent>, MMEventListener<TopDownEngineEvent>
{
    [Header("Settings")]
    [SerializeField] protected SaveDataEventsSO inventoryOpenEvent;
    [SerializeField] protected SaveDataEventsSO inventoryClosesEvent;

    [Header("Debug")]
    [MMReadOnly] [SerializeField] protected string decisionStartTimeText;
    [MMReadOnly] [SerializeField] protected string decisionEndTimeText;
    [MMReadOnly] [SerializeField] protected string decisionLastText;

    protected DateTime _decisionStartTime;
    protected DateTime _decisionEndTime;
    protected TimeSpan _decisionLast;

    /// <summary>
    /// On enable, we start listening for MMGameEvents. You may want to extend that to listen to other types of events.
    /// </summary>
    protected virtual void OnEnable()
    {
        this.MMEventStartListening<MMGameEvent>();
        this.MMEventStartListening<TopDownEngineEvent>();
    }
    
    protected virtual void PauseGame()
    {
        _decisionStartTime = DateTime.Now;
        UpdateStartTime();
    }
    
    protected virtual void ContinueGame()
    {
        // A resume with no recorded start is ignored, so an unpause that arrives before any pause,
        // or again after the break was reported, sends nothing.
        if (_decisionStartTime == default(DateTime))
        {
            return;
        }
        _decisionEndTime = DateTime.Now;
        // Elapsed wall-clock time; a pause at 10:00:00 and resume at 10:02:30 gives 2.5 minutes.
        _decisionLast = _decisionEndTime - _decisionStartTime;
        ReportPauseGameTime(_decisionLast);
        _decisionStartTime = default(DateTime);
        UpdateEndTime();
        UpdateLastTime();
    }

    /// <summary>
    /// Triggered when a MMGameEvent gets sent
    /// </summary>
    /// <param name="eventType">The event sent</param>
    public void OnMMEvent(MMGameEvent eventType)
    {
        // Both checks run, so an open and a close event sharing one name would start and then
        // immediately end a span.
        if (eventType.EventName == inventoryOpenEvent.eventName)
        {
            PauseGame();    
        }

        if (eventType.EventName == inventoryClosesEvent.eventName)
        {
            ContinueGame();
        }
    }

    public void OnMMEvent(TopDownEngineEvent eventType)
    {
        switch (eventType.EventType)
        {
            case TopDownEngineEventTypes.Pause:
                PauseGame();
                break;
            case TopDownEngineEventTypes.UnPause:
                ContinueGame();
                break;
            // PauseNoMenu also starts a span, but only UnPause ends it.
            case TopDownEngineEventTypes.PauseNoMenu:
                PauseGame();
                break;
        }
    }

    protected virtual void UpdateStartTime()
    {
        decisionStartTimeText = _decisionStartTime.ToString();
    }
    protected virtual void UpdateEndTime()
    {
        decisionEndTimeText = _decisionEndTime.ToString();
    }
    protected virtual void UpdateLastTime()
    {
        decisionLastText = _decisionLast.ToString();
    }

    /// <summary>
    /// The end stamp is read again here, so it can differ from _decisionEndTime by a few ticks.
    /// </summary>
    private void ReportPauseGameTime(TimeSpan decisionTime)
    {
        var sceneName = SceneManager.GetActiveScene().name;
        var time = new TimeData
        {
            type = "Breaks",
            init = _decisionStartTime.ToString("o"), // ISO 8601 format
            end = DateTime.Now.ToString("o"), // ISO 8601 format
            minutes = (float) decisionTime.TotalMinutes,
            scene = sceneName,
            save_id = GameDataSaveLoaderController.SaveId
        };
        var json = JsonUtility.ToJson(time);
        ApiManager.Instance.PostRequest("time", json, null, true);
    }

    /// <summary>
    /// OnDisable, we stop listening for events.
    /// </summary>
    protected virtual void OnDisable()
    {
        this.MMEventStopListening<MMGameEvent>();
        this.MMEventStopListening<TopDownEngineEvent>();
    }
}
