/*
 * Serializable pair that ties a level button to a scene name, with the same two fields as Levels.
 */
using UnityEngine;
using UnityEngine.UI;

[System.Serializable]
public class Levels_v2
{
    [SerializeField] public Button LevelButton;
    [SerializeField] public string SceneName;
}
