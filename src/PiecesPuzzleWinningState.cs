/*
 * Closing state after the play phase. It hides the canvas, unfreezes the character, restores
 * inventory input, re-enables the button zone, applies the success rewards if the puzzle was
 * solved, and concludes into nextStates[0].
 */
using UnityEngine;

public class PiecesPuzzleWinningState : BaseStateBehaviour<PiecesPuzzleEntity>
{

    public override void Initialize(PiecesPuzzleEntity entity)
    {
        base.Initialize(entity);
    }

    public override void StartState()
    {
        base.StartState();
        ActionState();
    }

    protected override void ActionState()
    {
        base.ActionState();
        _machineEntity.SetActivePuzzleCanvas(false);
        _machineEntity.SetActiveCharacter(true);
        _machineEntity.SetActiveInventoryInput(true);
        _machineEntity.SetActiveButtonZone(true);
        _machineEntity.CheckPuzzleSuccess();
        
        ConcludeState();
    }

    public override void ConcludeState()
    {
        base.ConcludeState();
        StateConcludedMethod(nextStates[0]);
    }
}
