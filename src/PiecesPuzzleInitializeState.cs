/// <summary>
/// Opening state of the puzzle. Initialize hides the canvas and applies the board images, and each
/// start freezes the character, disables inventory input and concludes at once into nextStates[0].
/// </summary>
public class PiecesPuzzleInitializeState : BaseStateBehaviour<PiecesPuzzleEntity>
{
    public override void Initialize(PiecesPuzzleEntity entity)
    {
        base.Initialize(entity);
        _machineEntity.SetActivePuzzleCanvas(false);
        _machineEntity.SetBackgroundImage();
    }

    public override void StartState()
    {
        base.StartState();
        ActionState();
    }

    protected override void ActionState()
    {
        base.ActionState();
        _machineEntity.SetActiveCharacter(false);
        _machineEntity.SetActiveInventoryInput(false);
        ConcludeState();
    }

    public override void ConcludeState()
    {
        base.ConcludeState();
        StateConcludedMethod(nextStates[0]);
    }
}
