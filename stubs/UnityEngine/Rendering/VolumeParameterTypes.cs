// Stand-ins for the UnityEngine.Rendering volume parameter kinds (Unity engine) that Bloom uses: clamped floats and
// a colour. Clamped ones keep their value within their bounds. The parameterless constructors let a copied profile
// clone them.
using System;

namespace UnityEngine.Rendering
{
    [Serializable]
    public class MinFloatParameter : VolumeParameter<float>
    {
        private readonly float _min;

        private MinFloatParameter()
        {
        }

        public MinFloatParameter(float value, float min)
            : base(Math.Max(value, min))
        {
            _min = min;
        }

        public override float value
        {
            get { return m_Value; }
            set { m_Value = Math.Max(value, _min); }
        }
    }

    [Serializable]
    public class ClampedFloatParameter : VolumeParameter<float>
    {
        private readonly float _min;
        private readonly float _max;

        private ClampedFloatParameter()
        {
        }

        public ClampedFloatParameter(float value, float min, float max)
            : base(Math.Clamp(value, min, max))
        {
            _min = min;
            _max = max;
        }

        public override float value
        {
            get { return m_Value; }
            set { m_Value = Math.Clamp(value, _min, _max); }
        }
    }

    [Serializable]
    public class ColorParameter : VolumeParameter<Color>
    {
        private ColorParameter()
        {
        }

        public ColorParameter(Color value)
            : base(value)
        {
        }
    }
}
