using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Runs the BaseStateBehaviour states found on this object and its children over one entity T.
/// Start initialises every state with the entity; StartMachine (the puzzle's zone, or Testing by
/// hand) starts the entry state, and each StateConcluded moves on to the state it names. A run ends
/// when a state names the entry state again, names no state, or names one that is not here; the
/// next StartMachine then begins from the entry state.
/// </summary>
public class BaseStateMachine<T> : MonoBehaviour
{
    [Header("Settings")]
    [Tooltip("State a run begins with. Empty uses the first state found.")]
    [SerializeField]
    protected BaseStateSO entryState;

    [Header("Debug")]
    [MoreMountains.Tools.MMReadOnly]
    [SerializeField]
    protected bool isRunning;

    protected T _entity;
    protected readonly List<BaseStateBehaviour<T>> _states = new List<BaseStateBehaviour<T>>();
    protected BaseStateBehaviour<T> _currentState;
    private bool _initialized;

    public bool IsRunning => isRunning;
    public BaseStateBehaviour<T> CurrentStateBehaviour => _currentState;

    protected virtual void Start()
    {
        InitializeMachine();
    }

    protected virtual void OnDestroy()
    {
        foreach (var state in _states)
        {
            if (state != null)
                state.StateConcluded -= OnStateConcluded;
        }
    }

    /// <summary>
    /// Finds the entity (this object first, then its parents and children) and the states, and
    /// initialises each state once. Runs from Start, or earlier when the machine is started first.
    /// </summary>
    private void InitializeMachine()
    {
        if (_initialized)
            return;

        _initialized = true;
        _entity = FindEntity();

        _states.Clear();
        _states.AddRange(GetComponentsInChildren<BaseStateBehaviour<T>>(true));

        if (!IsPresent(_entity))
            Debug.LogWarning($"[{GetType().Name}] No {typeof(T).Name} found for the state machine.", this);

        foreach (var state in _states)
        {
            state.StateConcluded += OnStateConcluded;
            state.Initialize(_entity);
        }
    }

    /// <summary>
    /// Starts a run from the entry state. A call while a run is going on is ignored.
    /// </summary>
    public void StartMachine()
    {
        InitializeMachine();

        if (isRunning)
            return;

        var entry = GetEntryState();
        if (entry == null)
        {
            Debug.LogWarning($"[{GetType().Name}] The state machine has no states to run.", this);
            return;
        }

        isRunning = true;
        OnRunStarting();
        EnterState(entry, null);
    }

    /// <summary>
    /// Starts the machine by hand (StateMachineTesting's inspector hook).
    /// </summary>
    public void Testing()
    {
        StartMachine();
    }

    /// <summary>
    /// Called right before the entry state starts, for what a concrete machine prepares per run.
    /// </summary>
    protected virtual void OnRunStarting()
    {
    }

    private void OnStateConcluded(BaseStateSO next)
    {
        if (!isRunning)
            return;

        var previous = _currentState != null ? _currentState.CurrentState : null;
        var entry = GetEntryState();
        var nextState = FindState(next);

        if (nextState == null || nextState == entry)
        {
            _currentState = null;
            isRunning = false;
            return;
        }

        EnterState(nextState, previous);
    }

    /// <summary>
    /// The current state is set before StartState, because a state may conclude inside it.
    /// </summary>
    private void EnterState(BaseStateBehaviour<T> state, BaseStateSO previous)
    {
        _currentState = state;
        if (previous != null)
            state.SetPreviousState(previous);
        state.StartState();
    }

    private BaseStateBehaviour<T> GetEntryState()
    {
        if (entryState != null)
        {
            var state = FindState(entryState);
            if (state != null)
                return state;
        }

        return _states.Count > 0 ? _states[0] : null;
    }

    private BaseStateBehaviour<T> FindState(BaseStateSO stateId)
    {
        if (stateId == null)
            return null;

        foreach (var state in _states)
        {
            if (state != null && state.CurrentState == stateId)
                return state;
        }

        return null;
    }

    private T FindEntity()
    {
        T found = GetComponent<T>();
        if (!IsPresent(found))
            found = GetComponentInParent<T>();
        if (!IsPresent(found))
            found = GetComponentInChildren<T>(true);

        return IsPresent(found) ? found : default;
    }

    /// <summary>
    /// A destroyed engine object counts as missing, as in the engine's own null checks.
    /// </summary>
    private static bool IsPresent(T value)
    {
        if (value is Object engineObject)
            return engineObject != null;

        return value != null;
    }
}
