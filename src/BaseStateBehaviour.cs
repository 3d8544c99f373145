/*
 * Base for one state of a state machine over an entity of type T. Initialize stores the entity,
 * and StartState, ActionState and ConcludeState each record their phase in the inspector-visible
 * stateCurrently field. Subclasses report the end of a state through StateConcludedMethod, and
 * listeners subscribe to the two public actions.
 */
using System;
using UnityEngine;

public class BaseStateBehaviour<T> : MonoBehaviour
{
    public Action StateStarted;
    /// <summary>
    /// Raised with the state to run next, which the subclass picks from nextStates.
    /// </summary>
    public Action<BaseStateSO> StateConcluded;
    
    [Header("Settings")]
    [SerializeField]
    protected BaseStateSO currentState;
    [SerializeField]
    protected BaseStateSO[] nextStates;

    [Header("Debug")]
    [SerializeField]
    protected CurrentBaseState stateCurrently;

    protected BaseStateSO _previousState;
    protected T _machineEntity;

    public BaseStateSO CurrentState => currentState;

    public virtual void Initialize(T entity)
    {
        _machineEntity = entity;
    }
    public void SetPreviousState(BaseStateSO state)
    {
        _previousState = state;
        SetCurrentBaseState(CurrentBaseState.SetPrevious);
    }
    
    public virtual void StartState()
    {
        SetCurrentBaseState(CurrentBaseState.Initialize);
    }
    
    protected virtual void ActionState()
    {
        SetCurrentBaseState(CurrentBaseState.Action);
    }

    public virtual void ConcludeState()
    {
        SetCurrentBaseState(CurrentBaseState.Conclude);
    }

    protected void SetCurrentBaseState(CurrentBaseState baseState)
    {
        stateCurrently = baseState;
    }
    protected void StateStartedMethod()
    {
        StateStarted?.Invoke();
    }

    protected void StateConcludedMethod(BaseStateSO state)
    {
        StateConcluded?.Invoke(state);
    }
}
