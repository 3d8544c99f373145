using UnityEngine;

namespace InEditorCustom.Interaction
{
    /// <summary>
    /// Marks a string field to be drawn in the inspector as a button that calls the named method
    /// of the component. It only matters in the editor; at runtime the field is a plain string.
    /// </summary>
    public class InspectorButtonAttribute : PropertyAttribute
    {
        public readonly string MethodName;

        public InspectorButtonAttribute(string methodName)
        {
            MethodName = methodName;
        }
    }
}
