/// <summary>
/// Concrete state machine type for this entity, so it can be used as a component.
/// </summary>
public class PiecesPuzzleStateMachine : BaseStateMachine<PiecesPuzzleEntity>
{
}
