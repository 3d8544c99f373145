/*
 * Asset used as an identity key that links form elements to the next one; its only data is a name
 * string.
 */
using UnityEngine;


[CreateAssetMenu(fileName = "FormElementRerence", menuName = "ScriptableObjects/UI/FormElement")]
public class FormElementReferenceSO : ScriptableObject
{
    public string inputFieldName;
}
