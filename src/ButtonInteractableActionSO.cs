/*
 * Asset pairing a display name with the UIEventTypes value a button triggers.
 */
using UnityEngine;

[CreateAssetMenu(fileName = "ButtonAction", menuName = "ScriptableObjects/UI/ButtonAction")]
public class ButtonInteractableActionSO : ScriptableObject
{
    public string actionName;
    public UIEventTypes buttonAction;
}
