/*
 * Lets dialogue Lua scripts move NPCs and the player to configured story points. OnEnable
 * registers three Lua functions. MoveNPCCharacter resolves the NPC and its target point by actor
 * name, starts a tokened movement operation with a timeout coroutine, subscribes to fade-out
 * events and plays the fade feedback. When a fade-out event with the settings' fade ID arrives,
 * the NPC is snapped to the point and the operation is torn down. MovePlayer skips the fade and
 * hands its target to the TeleporterHandler. All lookups go through a dictionary built lazily from
 * the serialized list and keyed by DialogueActor actor name.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq.Expressions;
using MoreMountains.Feedbacks;
using MoreMountains.Tools;
using MoreMountains.TopDownEngine;
using PixelCrushers.DialogueSystem;
using TMPro;
using UnityEngine;
using UnityEngine.SceneManagement;
using Character = MoreMountains.TopDownEngine.Character;

/// <summary>
/// One entry per NPC; both arrays are indexed directly by the reference point passed in from Lua.
/// </summary>
[Serializable]
public class QuestSequenceData
{
    public Transform npcTransform;
    public TeleporterExtended[] npcStoryPoints;
    public TeleporterExtended[] playerStoryPoints;
}

/// <summary>
/// Adds a public virtual entry point that forwards to the base Teleport.
/// </summary>
public class TeleporterExtended : Teleporter
{   
    public virtual void TeleportCharacter(GameObject character)
    {
        Teleport(character);
    }
}

public class QuestSequenceCharacterMovement : MonoBehaviour,MMEventListener<MMFadeOutEvent>
{
    [Header("Dependencies")]
    [SerializeField] private List<QuestSequenceData> npcStoryPoints;
    [SerializeField] private MMF_Player fadeFeedbacks;
    [SerializeField] private float movementFadeTimeout = 5f;


    [Header("Settings")]
    [SerializeField] private QuestSequenceSettingsSO settings;
    [SerializeField] private bool debugLogging;

    /// <summary>
    /// Keyed by the DialogueActor actor name found under each npcTransform, not by the transform's
    /// name.
    /// </summary>
    private Dictionary<string, QuestSequenceData> _npcStoryPointMap;
    private Transform _npcToMove;
    private Transform _npcPoint;

    private Character _character;
    private TeleporterExtended _currentTeleporter;
    private TeleporterExtended _characterTeleporterTarget;
    private TeleporterHandler _teleporterHandler;

    private Coroutine _movementTimeoutCoroutine;
    private bool _movementOperationActive;
    /// <summary>
    /// Bumped on every start so a timeout coroutine can tell whether the operation it was started
    /// for is still the current one.
    /// </summary>
    private int _movementOperationToken;
    private string _movementOperationNpcName;
    private int _movementOperationReferencePoint;

    private void Awake()
    {
        _teleporterHandler = new TeleporterHandler();
    }

    private void Start()
    {
        CreateDictionary();
    }

    /// <summary>
    /// Lua supplies numbers as double, and the cast truncates, so 2.9 selects point 2. NPC, point,
    /// fade feedback and settings must all resolve, or nothing happens beyond a warning.
    /// </summary>
    public void MoveNPCCharacter(string npcName,double referencePoint)
    {
        GetCharacterReference();

        _npcToMove = GetCharacterToMove(npcName);
        _currentTeleporter = GetPointToGo(npcName, (int)referencePoint);

        if (_npcToMove == null || _currentTeleporter == null || fadeFeedbacks == null || settings == null)
        {
            Debug.LogWarning(
                $"[QuestSequenceCharacterMovement] Could not move NPC '{npcName}' to story point {(int)referencePoint}. " +
                $"NPC assigned: {_npcToMove != null}, point assigned: {_currentTeleporter != null}, " +
                $"fade feedback assigned: {fadeFeedbacks != null}, settings assigned: {settings != null}.",
                this);
            return;
        }

        if (_movementOperationActive)
        {
            Debug.LogWarning(
                $"[QuestSequenceCharacterMovement] Replacing active NPC movement '{_movementOperationNpcName}' " +
                $"story point {_movementOperationReferencePoint} with '{npcName}' story point {(int)referencePoint}.",
                this);
            // ClearMovementOperation nulls _npcToMove and _currentTeleporter, so the freshly
            // resolved values are saved and restored around it.
            Transform npcToMove = _npcToMove;
            TeleporterExtended currentTeleporter = _currentTeleporter;
            ClearMovementOperation();
            _npcToMove = npcToMove;
            _currentTeleporter = currentTeleporter;
        }

        _teleporterHandler.SetCurrentTeleport(_currentTeleporter);
        _npcPoint = _currentTeleporter.transform;

        StartMovementOperation(npcName, (int)referencePoint);
        // Listening starts before the feedback plays, so a fade event raised while it plays is
        // still received.
        EventRegister.MMEventStartListening(this);
        fadeFeedbacks.PlayFeedbacks(_npcToMove.position);
    }

    public void MoveNPCCharacterRandom(string npcName,double minReferencePoint,double maxReferencePoint)
    {
        // Rounds instead of truncating, unlike MoveNPCCharacter: 1.6 becomes 2.
        int minPoint = Mathf.RoundToInt((float)minReferencePoint);
        int maxPoint = Mathf.RoundToInt((float)maxReferencePoint);

        // The range is inclusive on both sides; inverted ranges are accepted
        // instead of silently picking the first value.
        if (maxPoint < minPoint)
        {
            (minPoint, maxPoint) = (maxPoint, minPoint);
        }

        // Unity's int Random.Range is min-inclusive and max-exclusive.
        int selectedPoint = UnityEngine.Random.Range(minPoint, maxPoint + 1);
        MoveNPCCharacter(npcName, selectedPoint);
    }

    public void MovePlayer(string npcName, double referencePoint)
    {
        GetCharacterReference();

        // Reads the playerStoryPoints of the named NPC's entry, not the npcStoryPoints.
        _characterTeleporterTarget = GetPointToGo(npcName, (int)referencePoint,true);
        
        if (_character == null || _characterTeleporterTarget == null)
        {
            Debug.LogWarning(
                $"[QuestSequenceCharacterMovement] Could not move player using '{npcName}' story point {(int)referencePoint}. " +
                $"Player assigned: {_character != null}, point assigned: {_characterTeleporterTarget != null}.",
                this);
            return;
        }
        
        // No fade, timeout or operation state is involved here, so this does not interrupt an NPC
        // movement in progress.
        _teleporterHandler.SetTeleportTarget(_characterTeleporterTarget,_character.gameObject);
    }
    
    /// <summary>
    /// Reached only from OnMMEvent once the expected fade ID arrives during an active operation.
    /// </summary>
    private void TeleportNPC()
    {
        if (_npcToMove == null || _npcPoint == null)
        {
            Debug.LogWarning(
                $"[QuestSequenceCharacterMovement] Fade event received without an NPC and point ready to teleport.",
                this);
            ClearMovementOperation();
            return;
        }

        _npcToMove.transform.position = _npcPoint.position;
        Log($"Completed NPC movement '{_movementOperationNpcName}' story point {_movementOperationReferencePoint}.");
        ClearMovementOperation();
    }

    private void StartMovementOperation(string npcName, int referencePoint)
    {
        _movementOperationActive = true;
        _movementOperationNpcName = npcName;
        _movementOperationReferencePoint = referencePoint;
        _movementOperationToken++;

        // Only one timeout runs at a time; the previous one is stopped before the new token's
        // coroutine starts.
        if (_movementTimeoutCoroutine != null)
        {
            StopCoroutine(_movementTimeoutCoroutine);
        }

        _movementTimeoutCoroutine = StartCoroutine(MovementTimeoutCoroutine(_movementOperationToken));
        Log($"Started NPC movement '{npcName}' story point {referencePoint} with fade ID '{settings.fadeID}'.");
    }

    private IEnumerator MovementTimeoutCoroutine(int operationToken)
    {
        // A timeout of zero or less skips the wait entirely. The wait uses real time, so a
        // timeScale of zero does not stretch it.
        float timeout = Mathf.Max(0f, movementFadeTimeout);
        if (timeout > 0f)
        {
            yield return new WaitForSecondsRealtime(timeout);
        }

        // A newer operation or an already completed one makes this coroutine stale, and it exits
        // without touching state.
        if (!_movementOperationActive || operationToken != _movementOperationToken)
        {
            yield break;
        }

        Debug.LogWarning(
            $"[QuestSequenceCharacterMovement] Timed out waiting for fade event '{settings.fadeID}' " +
            $"while moving NPC '{_movementOperationNpcName}' to story point {_movementOperationReferencePoint}.",
            this);

        // The reference is cleared first so ClearMovementOperation does not try to stop the very
        // coroutine that is calling it.
        _movementTimeoutCoroutine = null;
        ClearMovementOperation();
    }

    /// <summary>
    /// Can run when no operation is active, as OnDisable does, and always unsubscribes from fade
    /// events and drops the NPC and point references.
    /// </summary>
    private void ClearMovementOperation()
    {
        if (_movementTimeoutCoroutine != null)
        {
            StopCoroutine(_movementTimeoutCoroutine);
            _movementTimeoutCoroutine = null;
        }

        EventRegister.MMEventStopListening(this);
        _movementOperationActive = false;
        _movementOperationNpcName = null;
        _movementOperationReferencePoint = 0;
        _npcToMove = null;
        _npcPoint = null;
        _currentTeleporter = null;
    }

    private Transform GetCharacterToMove(string npcName)
    {
        // Building here as well as in Start covers Lua calls that arrive before Start has run.
        CreateDictionary();

        if (_npcStoryPointMap.TryGetValue(npcName, out QuestSequenceData npcData))
        {
            return npcData.npcTransform;
        }

        Debug.LogWarning($"[QuestSequenceCharacterMovement] NPC '{npcName}' is not configured in the quest sequence story points.", this);
        return null;
    }

    private TeleporterExtended GetPointToGo(string npcName, int referencePoint, bool playerPoint = false)
    {
        CreateDictionary();

        if (!_npcStoryPointMap.TryGetValue(npcName, out QuestSequenceData questSequenceData))
        {
            Debug.LogWarning($"[QuestSequenceCharacterMovement] NPC '{npcName}' is not configured in the quest sequence story points.", this);
            return null;
        }

        TeleporterExtended[] points = playerPoint
            ? questSequenceData.playerStoryPoints
            : questSequenceData.npcStoryPoints;
        string pointOwner = playerPoint ? "player" : "NPC";

        // The index must fall in 0..Length-1; with three points, 3 or -1 is rejected.
        if (points == null || referencePoint < 0 || referencePoint >= points.Length)
        {
            Debug.LogWarning(
                $"[QuestSequenceCharacterMovement] {pointOwner} story point {referencePoint} for '{npcName}' is outside the configured range.",
                this);
            return null;
        }

        // An unassigned slot is still returned as null after the warning; callers treat null as
        // failure.
        if (points[referencePoint] == null)
        {
            Debug.LogWarning(
                $"[QuestSequenceCharacterMovement] {pointOwner} story point {referencePoint} for '{npcName}' is not assigned.",
                this);
        }

        return points[referencePoint];
    }
    
    private void CreateDictionary()
    {
        if (_npcStoryPointMap != null) return;

        _npcStoryPointMap = new Dictionary<string, QuestSequenceData>();

        // Null entries, entries without an actor name and repeated actor names are skipped, so the
        // first entry for an actor wins.
        foreach (QuestSequenceData values in npcStoryPoints)
        {
            if (values == null || values.npcTransform == null)
            {
                Debug.LogWarning("[QuestSequenceCharacterMovement] Ignoring an empty quest sequence story point entry.", this);
                continue;
            }

            DialogueActor dialogueActor = values.npcTransform.GetComponentInChildren<DialogueActor>();
            if (dialogueActor == null || string.IsNullOrWhiteSpace(dialogueActor.actor))
            {
                Debug.LogWarning(
                    $"[QuestSequenceCharacterMovement] '{values.npcTransform.name}' has no DialogueActor actor name.",
                    this);
                continue;
            }

            if (_npcStoryPointMap.ContainsKey(dialogueActor.actor))
            {
                Debug.LogWarning(
                    $"[QuestSequenceCharacterMovement] Duplicate story point entry for actor '{dialogueActor.actor}' ignored.",
                    this);
                continue;
            }

            _npcStoryPointMap.Add(dialogueActor.actor, values);
        }
    }

    private void GetCharacterReference()
    {
        // Resolved once and cached; the first player registered with the LevelManager is the one
        // used.
        if (_character != null) return;
        
        if (LevelManager.Instance == null || LevelManager.Instance.Players == null || LevelManager.Instance.Players.Count == 0)
        {
            Debug.LogWarning("[QuestSequenceCharacterMovement] Could not resolve the current player.", this);
            return;
        }

        _character = LevelManager.Instance.Players[0];
    }


    #region Settings

    private void OnEnable()
    {
        // The lambdas are only inspected to obtain the MethodInfo bound to this instance; they are
        // never invoked.
        Lua.RegisterFunction("MoveNPCCharacter",this, SymbolExtensions.GetMethodInfo(() => MoveNPCCharacter(String.Empty,0.0)));
        Lua.RegisterFunction("MoveNPCCharacterRandom",this, SymbolExtensions.GetMethodInfo(() => MoveNPCCharacterRandom(String.Empty,0.0,0.0)));
        Lua.RegisterFunction("MovePlayer",this, SymbolExtensions.GetMethodInfo(() => MovePlayer(String.Empty,0.0)));
    }

    private void OnDisable()
    {
        Lua.UnregisterFunction("MoveNPCCharacter");
        Lua.UnregisterFunction("MoveNPCCharacterRandom");
        Lua.UnregisterFunction("MovePlayer");
        // Stops any pending timeout and fade listening so a disabled component does not react to a
        // later fade.
        ClearMovementOperation();
    }
    #endregion

    /// <summary>
    /// Events are ignored while idle; fade events with a different ID are only logged and leave the
    /// operation waiting.
    /// </summary>
    public void OnMMEvent(MMFadeOutEvent eventType)
    {
        if (!_movementOperationActive || settings == null)
        {
            return;
        }

        if (eventType.ID == settings.fadeID)
        {
            TeleportNPC();
            return;
        }

        Log($"Ignored fade event '{eventType.ID}' while waiting for '{settings.fadeID}'.");
    }

    private void Log(string message)
    {
        if (!debugLogging)
        {
            return;
        }

        // Prefixes the frame count and unscaled time so the start and completion of an operation
        // can be matched.
        Debug.Log($"[QuestSequenceCharacterMovement] frame={Time.frameCount} t={Time.unscaledTime:F2} {message}", this);
    }
}
