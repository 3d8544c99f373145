// Stand-in for UnityEngine.Rendering.VolumeComponent (Unity engine): base of the settings a volume profile holds.
namespace UnityEngine.Rendering
{
    public class VolumeComponent : ScriptableObject
    {
    }
}
