/*
 * Wraps a List for serialization and recreates it whenever the field is found null, so every
 * method works on a list that exists.
 */
using System.Collections.Generic;

[System.Serializable]
public class SerializableList<T>
{
    public List<T> data;

    public SerializableList()
    {
        data = new List<T>();
    }

    public void AddSingleDataToList(T value)
    {
        if (data == null)
            data = new List<T>();

        // Contains uses default equality, so reference types count as duplicates only when they
        // are the same instance, unless Equals is overridden.
        if (!data.Contains(value))
            data.Add(value);
    }

    public void AddToList(T value)
    {
        if (data == null)
            data = new List<T>();

        data.Add(value);
    }

    public void AddList(List<T> values)
    {
        if (data == null)
            data = new List<T>();

        // Replaces the contents rather than appending to them.
        data.Clear();

        foreach (T value in values)
        {
            data.Add(value);
        }
    }

    public List<T> GetList() {
        if (data == null)
            data = new List<T>();

        return data;
    }
}
