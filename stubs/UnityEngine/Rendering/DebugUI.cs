// Stand-in for UnityEngine.Rendering.DebugUI (Unity engine): the runtime debug-panel types' container. Only the
// class name is used (as `using static`), so it is empty.
namespace UnityEngine.Rendering
{
    public class DebugUI
    {
    }
}
