// Stand-in for UnityEngine.GUILayoutOption (Unity engine immediate-mode GUI): one size option for a layout element.
namespace UnityEngine
{
    public sealed class GUILayoutOption
    {
        internal GUILayoutOption(string kind, float value)
        {
            Kind = kind;
            Value = value;
        }

        internal string Kind { get; }

        internal float Value { get; }
    }
}
