/*
 * Runs the timed play phase of the puzzle. StartState builds a connection handler from the
 * settings' start and end positions, listens for UI and timer events, and shows the canvas and
 * close button; ActionState then starts the timer and enables the pieces. The phase ends when the
 * handler reports completion, when the close button sends ClosePuzzle, or when the timer runs out.
 * Each path goes through OnPuzzleEnded, which removes the subscriptions before concluding.
 */
using MoreMountains.Tools;
using UnityEngine;
using UnityEngine.SceneManagement;

public class PiecesPuzzleMovingPiecesState : BaseStateBehaviour<PiecesPuzzleEntity>, MMEventListener<UIEvent>, MMEventListener<TimeCounterEvent>
{
    private PiecesPuzzleBoardConnectionHandler _boardConnectionHandler;

    private TimerCounter _timerCounter;
    private float _puzzleTime;
    private bool _isCounting;
    private bool _countTimeEnds;
    private bool _updatingTimer;

    /// <summary>
    /// The flag is true only while this component's own UpdateTimer runs, so the timer event
    /// handler ignores timer events raised at any other moment.
    /// </summary>
    private void Update()
    {
        _updatingTimer = true;
        if(_isCounting)
            _timerCounter.UpdateTimer();
        _updatingTimer = false;
    }
    public override void Initialize(PiecesPuzzleEntity entity)
    {
        base.Initialize(entity);
        _timerCounter = new TimerCounter();
    }
    public override void StartState()
    {
        base.StartState();
        _boardConnectionHandler = new PiecesPuzzleBoardConnectionHandler(_machineEntity.Settings.GetInitialPosition(), _machineEntity.Settings.GetFinalPosition());
        EventRegister.MMEventStartListening<UIEvent>(this);
        EventRegister.MMEventStartListening<TimeCounterEvent>(this);
        _machineEntity.SetActivePuzzleCanvas(true);
        _boardConnectionHandler.CreateBoardMap(_machineEntity.BoardPiecesCreated);
        _machineEntity.SetActiveCloseButton(true);
        _isCounting = false;
        _countTimeEnds = false;
        _puzzleTime = _machineEntity.Settings.puzzleTime;
        ActionState();
    }

    protected override void ActionState()
    {
        base.ActionState();
        Debug.Log("MovingState Action");
        // Removed again in OnPuzzleEnded, so each run holds exactly one subscription.
        _boardConnectionHandler.PuzzleCompleted += CheckPuzzleCompleted;
        _timerCounter.StartCounting(_puzzleTime);
        _isCounting = true;
        _machineEntity.SetBoardPiecesActivate(true);
    }

    public override void ConcludeState()
    {
        base.ConcludeState();
        _machineEntity.SetBoardPiecesActivate(false);
        
        // Index 1 only after a timeout; success and closing both continue to nextStates[0].
        StateConcludedMethod(nextStates[_countTimeEnds ? 1 : 0]);
    }

    private void RestartPuzzle()
    {
        // This only clears the flag; the success reports and effects run only for true.
        _machineEntity.SetIsSucces(false);
        _boardConnectionHandler.RestartPuzzle();
        OnPuzzleEnded();
    }
    private void CheckPuzzleCompleted()
    {
        _machineEntity.SetIsSucces(true);
        OnPuzzleEnded();
    }
    
    void OnPuzzleEnded()
    {
        EventRegister.MMEventStopListening<UIEvent>(this);
        EventRegister.MMEventStopListening<TimeCounterEvent>(this);
        _boardConnectionHandler.PuzzleCompleted -= CheckPuzzleCompleted;
        _machineEntity.SetActiveCloseButton(false);
        _isCounting = false;
        _timerCounter.StopCounting();
        ConcludeState();
    }

    public void OnMMEvent(UIEvent eventType)
    {
        if(eventType.EventType == UIEventTypes.ClosePuzzle)
            RestartPuzzle();
    }

    public void OnMMEvent(TimeCounterEvent eventType)
    {
        switch (eventType.EventType)
        {
            case TimeCounterTypes.TimerEnded when _updatingTimer:
                _countTimeEnds = true;
                // Moves the entity to its next settings entry before restarting, so the next run
                // uses another board when more than one is configured.
                _machineEntity.AddToSelectionBoard();
                ReportPuzzleAction("Riddles","Lose");
                RestartPuzzle();
                break;
            case TimeCounterTypes.TimerUpdated when _updatingTimer:
                // For example, with puzzleTime 30 and 15 seconds left the bar shows 0.5, and the
                // text format rounds 7.6 to 08.
                var progress = eventType.CurrentTime / _puzzleTime; // 1 to 0
                var progressText = eventType.CurrentTime;
                Debug.Log($"MovingStateTime: {progress}");
                _machineEntity.SetProgressBar(progress);
                _machineEntity.SetProgressText(progressText.ToString("00"));
                break;
        }
    }
    
    private void ReportPuzzleAction(string type, string action)
    {
        var actionData = new ActionData
        {
            type = type,
            action = action,
            scene = SceneManager.GetActiveScene().name,
            save_id = GameDataSaveLoaderController.SaveId
        };

        string actionJson = JsonUtility.ToJson(actionData);
        ApiManager.Instance.PostRequest("actions", actionJson, null, true);
    }
}
