/*
 * A ScriptableObject asset that pairs a button name with a Unity KeyCode.
 */
using UnityEngine;

[CreateAssetMenu(fileName = "ButtonReference", menuName = "ScriptableObjects/Fishing/ButtonReference")]
public class ButtonReferenceSO : ScriptableObject
{
    public string buttonName;
    public KeyCode buttonKeyCode;
}
