/// <summary>
/// Saved state of the pieces puzzle (JSON).
/// </summary>
[System.Serializable]
public class PiecesPuzzleData
{
    public bool isSuccess;
    public bool isDefeated;
}
