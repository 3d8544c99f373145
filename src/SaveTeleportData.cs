/// <summary>
/// Saved teleport unlocks (JSON).
/// </summary>
[System.Serializable]
public class SaveTeleportData
{
    public SerializableList<TeleportDataSave> saveTeleportData;
}
