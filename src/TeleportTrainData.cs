/// <summary>
/// Serializable save record for one teleport's ID, name and activation flag.
/// </summary>
[System.Serializable]
public class TeleportTrainData
{
    public int teleportID;
    public string teleportName;
    public bool isActived;
}
