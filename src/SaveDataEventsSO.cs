/*
 * Asset naming a game event; SaveDataManager sends its eventName as an MMGameEvent.
 */
using UnityEngine;

[CreateAssetMenu(fileName = "DataEvent", menuName = "ScriptableObjects/SaveSystem/Event")]
public class SaveDataEventsSO : ScriptableObject
{
    public string eventName;
}
