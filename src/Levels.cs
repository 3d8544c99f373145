/*
 * Serializable pair that ties a level button to a scene name, editable in the inspector.
 */
using UnityEngine;
using UnityEngine.UI;

[System.Serializable]
public class Levels
{
    [SerializeField] public Button LevelButton;
    [SerializeField] public string SceneName;
}
