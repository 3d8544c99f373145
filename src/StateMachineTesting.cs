/*
 * Forwards its public Testing call to the serialized puzzle state machine's Testing method.
 */
using UnityEngine;

public class StateMachineTesting : MonoBehaviour
{
    [Header("StateMachine")]
    [SerializeField]
    private BaseStateMachine<PiecesPuzzleEntity> stateMachine;

    public void Testing()
    {
        stateMachine.Testing();
    }
}
