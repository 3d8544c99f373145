/// <summary>
/// Saved player position (JSON). hasSavedPosition tells a real save from empty data.
/// </summary>
[System.Serializable]
public class PlayerPositionSaveData
{
    public bool hasSavedPosition;
    public float x;
    public float y;
    public float z;
}
