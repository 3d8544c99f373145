/*
 * Saves and restores the active state of a set of scene objects by name. OnSave writes two
 * parallel lists, states and names, as JSON. OnLoad rebuilds a name-to-state map from those lists,
 * and SetElementsState applies it to the current objects by matching names. The two lists must
 * stay paired index for index.
 */
using MoreMountains.Tools;
using System.Collections.Generic;
using UnityEngine;

public class ElementActiveStateSaver : MMPersistentBase
{
    [Header("ElementsToSave")]
    [SerializeField] protected Transform[] elementsToSaveState;

    public override string OnSave()
    {
        ElementActivateStateData dataState = default;
        dataState.elementsStateList = new SerializableList<bool>();
        dataState.elementsStateNames = new SerializableList<string>();

        List<string> elementsStateNames = new List<string>();
        List<bool> elementsState = new List<bool>();

        // Null entries are skipped for both lists, so their indices stay paired.
        foreach (Transform element in elementsToSaveState)
        {
            if (element != null)
            {
                bool elementState = element.gameObject.activeSelf;
                string elementName = element.name;

                elementsState.Add(elementState);
                elementsStateNames.Add(elementName);

                dataState.elementsStateList.AddToList(elementState);
                dataState.elementsStateNames.AddToList(elementName);
            }
        }

        return JsonUtility.ToJson(dataState);
    }

    public override void OnLoad(string data)
    {
        // With no saved data, the objects keep their scene state.
        if (data == null)
        {
            return;
        }

        ElementActivateStateData dataToLoad = JsonUtility.FromJson<ElementActivateStateData>(data);

        Dictionary<string, bool> stateToSet = new Dictionary<string, bool>();

        List<string> elementsStateNames = new List<string>();
        List<bool> elementsStateList = new List<bool>();

        foreach (bool value in dataToLoad.elementsStateList.GetList())
        {
            elementsStateList.Add(value);
        }

        foreach (string name in dataToLoad.elementsStateNames.GetList())
        {
            elementsStateNames.Add(name);
        }

        for (int i = 0; i < elementsStateNames.Count; i++)
        {
            string key = elementsStateNames[i];
            bool value = elementsStateList[i];

            // With duplicate names, the first saved state wins. For example, two objects named
            // Door saved as true and then false both load as true.
            if (!stateToSet.ContainsKey(key))
            {
                stateToSet.Add(key, value);
            }
        }

        SetElementsState(stateToSet);
    }

    protected virtual void SetElementsState(Dictionary<string, bool> states)
    {
        foreach (Transform element in elementsToSaveState)
        {
            if (element == null)
            {
                continue;
            }

            // Objects whose names were not saved keep their current state.
            if (states.TryGetValue(element.name, out bool stateToSet))
            {
                element.gameObject.SetActive(stateToSet);
            }
        }
    }
}
