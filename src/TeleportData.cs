/// <summary>
/// Two records per teleport: TeleportData holds the name asset at runtime, and TeleportDataSave
/// holds its name string for saving.
/// </summary>
[System.Serializable]
public class TeleportData 
{
    public int teleportID;
    public TeleportNameSO teleportName;
    public bool isActived;
}

[System.Serializable]
public class TeleportDataSave
{
    public int teleportID;
    public string teleportName;
    public bool isActived;
}
