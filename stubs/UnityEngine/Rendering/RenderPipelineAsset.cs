// Stand-in for UnityEngine.Rendering.RenderPipelineAsset (Unity engine): base of render pipeline settings assets.
namespace UnityEngine.Rendering
{
    public class RenderPipelineAsset : ScriptableObject
    {
    }
}
