// Stand-in for UnityEngine.Rendering.Universal.Bloom (URP): the bloom volume settings, held (nothing is drawn).
namespace UnityEngine.Rendering.Universal
{
    public sealed class Bloom : VolumeComponent
    {
        public MinFloatParameter threshold = new MinFloatParameter(0.9f, 0f);

        public MinFloatParameter intensity = new MinFloatParameter(0f, 0f);

        public ClampedFloatParameter scatter = new ClampedFloatParameter(0.7f, 0f, 1f);

        public ColorParameter tint = new ColorParameter(Color.white);
    }
}
