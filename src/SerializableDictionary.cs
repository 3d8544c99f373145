/*
 * Wraps a Dictionary for serialization; AddValue keeps the first value for a key, and AddValueMap
 * replaces the whole map.
 */
using System.Collections.Generic;

[System.Serializable]
public class SerializableDictionary<T,U>
{
    public Dictionary<T, U> dataMap;

    public SerializableDictionary()
    {
        dataMap = new Dictionary<T, U>();
    }

    public void AddValue(T key, U value)
    {
        if (!dataMap.ContainsKey(key))
        {
            dataMap.Add(key, value);
        }
    }

    public void AddValueMap(Dictionary<T, U> values)
    {
        // A different map is adopted by reference after the old one is emptied, so any other
        // holder of the old map sees it empty; passing the current map leaves it intact.
        if (!ReferenceEquals(dataMap, values))
        {
            dataMap.Clear();
        }
        dataMap = values;
    }

    public Dictionary<T, U> GetDataMap()
    {
        return dataMap;
    }
}
