/*
 * Saves the world positions of a fixed set of transforms as JSON and restores them on load,
 * matching each saved position to a transform by GameObject name. OnSave writes names and
 * positions into two parallel lists. OnLoad zips them back into a name-keyed dictionary, which
 * SetElementsState then applies.
 */
using MoreMountains.Tools;
using UnityEngine;
using System.Collections.Generic;

public class ElementPositionSaver : MMPersistentBase
{
    [Header("ElementsToSave")]
    [SerializeField] protected Transform[] elementsToSaveState;

    public override string OnSave()
    {
        ElementPositionData elementData = new ElementPositionData();
        elementData.elementsStateList = new SerializableList<SerializableVector3>();
        elementData.elementsStateNames = new SerializableList<string>();

        List<string> elementNames = new List<string>();
        List<SerializableVector3> elementPositions = new List<SerializableVector3>();

        // Null entries are skipped for both lists at once, so the name and position at each index
        // always belong to the same transform.
        foreach (var element in elementsToSaveState)
        {
            if (element != null)
            {
                SerializableVector3 pos = new SerializableVector3();
                pos.SetVector3(element.position);

                string name = element.name;

                elementPositions.Add(pos);
                elementNames.Add(name);

                elementData.elementsStateList.AddToList(pos);
                elementData.elementsStateNames.AddToList(name);
            }
        }

        return JsonUtility.ToJson(elementData);
    }

    public override void OnLoad(string data)
    {
        if (data == null)
        {
            return;
        }

        // Deserializás SOLO una vez
        ElementPositionData loadedData = JsonUtility.FromJson<ElementPositionData>(data);

        var states = new Dictionary<string, SerializableVector3>();
        List<string> elementsNames = new List<string>();
        List<SerializableVector3> elementsStates = new List<SerializableVector3>();

        foreach (var state in loadedData.elementsStateList.GetList())
        {
            elementsStates.Add(state);
        }

        foreach (var stateName in loadedData.elementsStateNames.GetList())
        {
            elementsNames.Add(stateName);
        }

        // Pairs names and positions by index, relying on the parallel order that OnSave wrote.
        for (int i = 0; i < elementsNames.Count; i++)
        {
            var stateName = elementsNames[i];
            var stateData = elementsStates[i];

            // Names must be unique: Dictionary.Add throws on a repeated name, such as two saved
            // elements both called "Door".
            states.Add(stateName, stateData);
        }

        // Ahora aplicás
        SetElementsState(states);
    }

    protected virtual void SetElementsState(Dictionary<string, SerializableVector3> states)
    {
        foreach (var element in elementsToSaveState)
        {
            // Transforms with no saved entry keep their current position.
            if (element != null && states.TryGetValue(element.name, out var saved))
            {
                element.position = saved.GetVector3();
            }
        }
    }
}
