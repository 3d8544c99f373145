// Stand-in for UnityEngine.Keyframe (Unity engine): one key of an AnimationCurve (time, value and Hermite tangents).
using System;

namespace UnityEngine
{
    [Serializable]
    public struct Keyframe
    {
        public Keyframe(float time, float value)
            : this(time, value, 0f, 0f)
        {
        }

        public Keyframe(float time, float value, float inTangent, float outTangent)
        {
            this.time = time;
            this.value = value;
            this.inTangent = inTangent;
            this.outTangent = outTangent;
        }

        public float time { get; set; }

        public float value { get; set; }

        /// <summary>Slope of the curve arriving at this key.</summary>
        public float inTangent { get; set; }

        /// <summary>Slope of the curve leaving this key.</summary>
        public float outTangent { get; set; }
    }
}
