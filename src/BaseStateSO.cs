using UnityEngine;

/// <summary>
/// Identifies one state of a state machine; states name their own and their next states with
/// these assets.
/// </summary>
[CreateAssetMenu(fileName = "State", menuName = "ScriptableObjects/StateMachine/State")]
public class BaseStateSO : ScriptableObject
{
}
