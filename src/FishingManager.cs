/*
 * Coordinates fishing across the scene. It finds every FishingPoint, initializes each with the
 * shared settings and the UI's mobile buttons, and relays point and handler events to
 * FishingUIController and to a lazily created FishingCharacterHandler. When a point reports
 * success or failure, it shows a result message and then runs a two-second TimerCounter of its own
 * from Update. The TimerEnded event of that timer calls EndFishing. EndFishing stops listening,
 * ends the character's fishing state, closes the UI and hands control back to the Dialogue System.
 */
using UnityEngine;
using PixelCrushers.DialogueSystem;
using MoreMountains.InventoryEngine;
using MoreMountains.Tools;

public class FishingManager : MonoBehaviour, MMEventListener<TimeCounterEvent>
{
    /// <summary>
    /// Result texts shown by the UI. fishingEnded is the message sent to the Dialogue System
    /// sequencer when fishing closes.
    /// </summary>
    const string sequenceCompletedMessage = "¡Secuencia completada!";
    const string failedFishingMessage = "Pesca fallida";
    const string succesFishingMessage = "Éxito de pesca";
    const string finishFishingMessage = "Pesca finalizada";
    const string fishingEnded = "FishingEnded";

    [Header("Dependencies")]
    [SerializeField] Transform fishingPointParent;
    [SerializeField] FishingUIController fishingUIController;

    [Header("Settings")]
    [SerializeField] FishingSettingsSO settings;

    FishingCharacterHandler _characterHandler;
    FishingPoint[] _fishingPoints;

    //timer
    TimerCounter _timerCounter;
    /// <summary>
    /// Set while the two-second result timer runs; Update advances the timer only then.
    /// </summary>
    bool _fishingFinished;
    /// <summary>
    /// As in FishingHandler, this marks the span of this class's own UpdateTimer call, so OnMMEvent
    /// reacts only to its own timer ending.
    /// </summary>
    bool _updatingTimer;

    bool _fishingSequenceRightPressed;

    private void Awake()
    {
        ResolveDependencies();
        // Without a parent, every FishingPoint in the scene is used. The true argument includes
        // inactive objects in both cases.
        _fishingPoints = fishingPointParent != null ? fishingPointParent.GetComponentsInChildren<FishingPoint>(true) : FindObjectsOfType<FishingPoint>(true);
        _timerCounter = new TimerCounter();
        for (int i = 0; i < _fishingPoints.Length; i++)
        {
            var fishingPoint = _fishingPoints[i];
            if (fishingPoint == null)
            {
                continue;
            }

            // Reading FishingMobileButtons also makes the UI controller fetch its view, which its
            // other methods rely on.
            fishingPoint.Initialize(settings, fishingUIController != null ? fishingUIController.FishingMobileButtons : null);
            fishingPoint.FishingStarted += OnStartedFishing;

            // Handler events are hooked only here. A point whose handler was not found during its
            // Initialize never reports wave progress to the UI.
            if (fishingPoint.FishingHandler != null)
            {
                fishingPoint.FishingHandler.SequenceStarted += OnFishingStarted;
                fishingPoint.FishingHandler.SingleSequenceSuccess += OnSingleFishingSequenceSuccess;
                fishingPoint.FishingHandler.SequenceCompleted += OnSequenceCompleted;
                fishingPoint.FishingHandler.TimeUpdated += OnTimeUpdated;
            }

            fishingPoint.FishingFailed += OnFishingFailed;
            fishingPoint.FishingSuccessed += OnFishingSuccessed;
        }
    }

    //Fishing Point Events
    void OnStartedFishing()
    {
        // Created on the first start and reused for later ones.
        if (_characterHandler == null)
        {
            _characterHandler = new FishingCharacterHandler();
            _characterHandler.Initialize();
        }

        _characterHandler.StartFishing();
    }

    private void Update()
    {
        if (_fishingFinished)
        {
            _updatingTimer = true;
            _timerCounter.UpdateTimer();
            _updatingTimer = false;
        }
    }


    //Fishing Handler Events
    void OnFishingStarted(FishingData currentSequence)
    {
        // Each UI forward returns early when there is no controller, so fishing still runs with no
        // UI in the scene.
        if (fishingUIController == null)
        {
            return;
        }

        fishingUIController.StartFishing(currentSequence);
    }

    void OnTimeUpdated(float currentTime)
    {
        if (fishingUIController == null)
        {
            return;
        }

        fishingUIController.UpdateTimeGauge(currentTime);
    }

    void OnSingleFishingSequenceSuccess(int singleSequence)
    {
        if (fishingUIController == null)
        {
            return;
        }

        fishingUIController.FishingSingleSequenceSuccess(singleSequence);
    }

    void OnSequenceCompleted()
    {
        if (fishingUIController == null)
        {
            return;
        }

        fishingUIController.FishingSequenceCompleted(sequenceCompletedMessage);
    }

    //Point Events
    void OnFishingFailed()
    {
        // Listening is added per result and removed in EndFishing, so the manager hears timer
        // events only during the result pause.
        EventRegister.MMEventStartListening<TimeCounterEvent>(this);
        if (fishingUIController != null)
        {
            fishingUIController.FishingSequenceCompleted(failedFishingMessage);
        }
        _fishingFinished = true;
        // The result message stays up for two seconds before EndFishing closes everything.
        _timerCounter.StartCounting(2);
    }

    void OnFishingSuccessed()
    {
        EventRegister.MMEventStartListening<TimeCounterEvent>(this);

        if (fishingUIController != null)
        {
            fishingUIController.FishingSequenceCompleted(succesFishingMessage);
        }
        
        _fishingFinished = true;
        _timerCounter.StartCounting(2);
    }

    void EndFishing()
    {
        EventRegister.MMEventStopListening<TimeCounterEvent>(this);
        _fishingFinished = false;

        if(_characterHandler != null)
        {
            _characterHandler.FishingEnded();
        }

        if (fishingUIController != null)
        {
            fishingUIController.EndFishing();
        }

        // Notifies Dialogue System sequences waiting for this message that fishing is over, then
        // shows the dialogue panel again.
        Sequencer.Message(fishingEnded);
        DialogueManager.SetDialoguePanel(true, false);
    }

    void ResolveDependencies()
    {
        if (fishingPointParent == null)
        {
            // Looks up the object by the exact name FishingPoints. If it is absent, Awake falls
            // back to a scene-wide search.
            GameObject fishingPoints = GameObject.Find("FishingPoints");
            if (fishingPoints != null)
            {
                fishingPointParent = fishingPoints.transform;
            }
        }

        if (fishingUIController == null)
        {
            fishingUIController = FindObjectOfType<FishingUIController>(true);
        }
    }

    public void OnMMEvent(TimeCounterEvent eventType)
    {
        if(eventType.EventType == TimeCounterTypes.TimerEnded && _updatingTimer)
        {
            EndFishing();
        }
    }
}
