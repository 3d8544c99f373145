/*
 * Runs one fishing attempt at a point. It starts the sibling FishingSequenceController, times each
 * wave with its own TimerCounter, and turns controller callbacks and timer events into public
 * events and into the success or failure callback given to FishingStart. Initialize must run
 * before FishingStart. The controller's SequenceStarted starts the wave timer, and Update advances
 * it while _isFishing is set. The controller's per-wave completion stops the timer, and a
 * TimerEnded raised during that update fails the attempt. Success and failure both drop the
 * controller subscriptions and call RestartActions, so the next FishingStart begins without
 * leftover handlers.
 */
using UnityEngine;
using System;
using MoreMountains.Tools;

public class FishingHandler : MonoBehaviour, MMEventListener<TimeCounterEvent>
{
    public Action<FishingData> SequenceStarted;
    public Action<float> TimeUpdated;
    public Action<int> SingleSequenceSuccess;
    public Action SequenceCompleted;
    /// <summary>
    /// Callbacks supplied to FishingStart. RestartActions clears them so a finished attempt cannot
    /// invoke them again.
    /// </summary>
    Action FishingSequenceFailed;
    Action FishingSequenceSuccess;

    TimerCounter _timerCounter;

    FishingPointSettingsSO _fishingData;
    FishingSequenceController _sequenceController;

    SimulateKeyPress[] _fishingMobileButtons;

    public int CurrentWave => _sequenceController.CurrentWave;
    public int CurrentSequence => _sequenceController.CurrentSequence;

    float _fishingTimer;
    bool _isFishing;
    /// <summary>
    /// True only while Update is inside UpdateTimer. OnMMEvent uses it to ignore timer events that
    /// arrive outside that call, such as those of the manager's own TimerCounter.
    /// </summary>
    bool _updatingTimer;

    private void Update()
    {
        if (_isFishing)
        {
            _updatingTimer = true;
            _timerCounter.UpdateTimer();
            _updatingTimer = false;
        }
    }


    public void Initialize(FishingPointSettingsSO settings, SimulateKeyPress[] fishingButtons)
    {
        _fishingData = settings;
        _timerCounter = new TimerCounter();
        _sequenceController = GetComponent<FishingSequenceController>();
        // A null array becomes empty, so the subscribe and unsubscribe loops over the buttons
        // simply do nothing.
        _fishingMobileButtons = fishingButtons ?? System.Array.Empty<SimulateKeyPress>();
    }
    public void FishingStart(Action SequenceFailed, Action SequenceSuccess)
    {
        if (_fishingData == null || _sequenceController == null)
        {
            Debug.LogWarning("[FishingHandler] Cannot start fishing because sequence dependencies are missing.", this);
            return;
        }

        // Listening starts here and stops in RestartActions, so timer events reach this handler
        // only during an attempt.
        EventRegister.MMEventStartListening<TimeCounterEvent>(this);
        FishingSequenceFailed = SequenceFailed;
        FishingSequenceSuccess = SequenceSuccess;
        // These subscriptions are removed only when the attempt succeeds or fails. Calling
        // FishingStart again before that would add each handler a second time.
        _sequenceController.SequenceStarted += OnStartNewSequence;
        _sequenceController.SingleSequenceSuccess += OnSingleSequenceSuccess;
        // OnSequenceComplete runs after every wave; OnFishingSuccess runs only once all waves are
        // done.
        _sequenceController.StartSequence(_fishingData, OnSequenceComplete, OnFishingSuccess);
        for (int i = 0; i < _fishingMobileButtons.Length; i++)
        {
            _fishingMobileButtons[i].FishingButtonPressed += FishingButttonPressed;
        }
    }

    void FishingButttonPressed(ButtonReferenceSO reference)
    {
        _sequenceController.FishingMobileButtonPressed(reference);
    }

    void StartCountTime()
    {
        _isFishing = true;
        // Each wave sets its own limit, for example sequenceTime 5 gives a five-second countdown.
        // CurrentWave indexes fishingData, so it must stay below the list's count.
        _fishingTimer = _fishingData.fishingData[_sequenceController.CurrentWave].sequenceTime;
        _timerCounter.StartCounting(_fishingTimer);
    }

    void OnCurrentTimeUpdated(float currentTime)
    {
        TimeUpdatedMethod(currentTime);
    }

    void OnSequenceFailed()
    {
        _sequenceController.SequenceStarted -= OnStartNewSequence;
        _sequenceController.SingleSequenceSuccess -= OnSingleSequenceSuccess;
        _isFishing = false;
        // Stops the controller's input coroutine and resets its counters before the caller's
        // failure callback runs.
        _sequenceController.FishingFailed();
        FishingSequenceFailed?.Invoke();
        RestartActions();
    }
    
    /// <summary>
    /// Stops the timer between waves; the timer is started again when the next wave raises
    /// SequenceStarted.
    /// </summary>
    void OnSequenceComplete()
    {
        _isFishing = false;
        _timerCounter.StopCounting();
        SequenceCompletedMethod();
    }

    void OnStartNewSequence()
    {
        // The timer is started before listeners hear SequenceStarted, so the countdown is already
        // running when the UI opens the wave.
        StartCountTime();
        SequenceStartedMethod();
    }

    void OnSingleSequenceSuccess()
    {
        SingleSequenceSuccessMethod();
    }

    void OnFishingSuccess()
    {
        _sequenceController.SequenceStarted -= OnStartNewSequence;
        _sequenceController.SingleSequenceSuccess -= OnSingleSequenceSuccess;
        // The wave timer is not stopped here. Clearing _isFishing is enough because Update no
        // longer advances it.
        _isFishing = false;
        FishingSequenceSuccess?.Invoke();
        RestartActions();
    }

    void RestartActions()
    {
        EventRegister.MMEventStopListening<TimeCounterEvent>(this);
        FishingSequenceFailed = null;
        FishingSequenceSuccess = null;
        for (int i = 0; i < _fishingMobileButtons.Length; i++)
        {
            _fishingMobileButtons[i].FishingButtonPressed -= FishingButttonPressed;
        }
    }

    //Events
    void SequenceCompletedMethod()
    {
        SequenceCompleted?.Invoke();
    }

    void SequenceStartedMethod()
    {
        SequenceStarted?.Invoke(_fishingData.fishingData[_sequenceController.CurrentWave]);
    }

    void SingleSequenceSuccessMethod()
    {
        SingleSequenceSuccess?.Invoke(CurrentSequence);
    }

    void TimeUpdatedMethod(float currentTime) => TimeUpdated?.Invoke(currentTime);


    //Interface Methods
    public void OnMMEvent(TimeCounterEvent eventType)
    {
        // Each update of this handler's own timer is relayed through TimeUpdated to listeners such
        // as FishingManager, which passes it on to the UI gauge.
        if (eventType.EventType == TimeCounterTypes.TimerUpdated && _updatingTimer)
        {
            OnCurrentTimeUpdated(eventType.CurrentTime);
        }

        // Only a TimerEnded event raised while this handler's own wave timer is updating counts as
        // a failure.
        if (eventType.EventType == TimeCounterTypes.TimerEnded && _updatingTimer)
        {
            OnSequenceFailed();
        }
    }
}
