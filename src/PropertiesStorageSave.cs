using System.Collections.Generic;

/// <summary>
/// The properties save file: the owned or explicitly tracked properties and the task-financing
/// gate flag.
/// </summary>
[System.Serializable]
public class PropertiesStorageSave
{
    public bool taskFinancingNetWorthGateReached;
    public List<PropertyDataSave> properties;

    public PropertiesStorageSave()
    {
        properties = new List<PropertyDataSave>();
    }
}
