/// <summary>
/// Pairs a property id with its saved farm state for serialization.
/// </summary>
[System.Serializable]
public class PropertyDataSave
{
    public string propertyId;
    public FarmDataSave state = new FarmDataSave();
}
