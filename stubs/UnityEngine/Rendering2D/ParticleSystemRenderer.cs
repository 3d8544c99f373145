// Stand-in for UnityEngine.ParticleSystemRenderer (Unity engine): a plain renderer holding materials and sorting.
namespace UnityEngine
{
    public class ParticleSystemRenderer : Renderer
    {
    }
}
