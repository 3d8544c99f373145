/// <summary>
/// Shape of one piece of the pipe puzzle board, by the sides it connects.
/// </summary>
public enum PiecesPuzzleKind
{
    Empty,
    End,
    Straight,
    Corner,
    Tee,
    Cross
}
