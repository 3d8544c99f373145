// Stand-in for UnityEngine.Rendering.VolumeParameter<T> (Unity engine): a volume setting's value and whether it
// overrides; setting value does not change overrideState, as in Unity.
using System;

namespace UnityEngine.Rendering
{
    [Serializable]
    public abstract class VolumeParameter
    {
        public bool overrideState;

        public virtual void Override(object value)
        {
            overrideState = true;
        }
    }

    [Serializable]
    public class VolumeParameter<T> : VolumeParameter
    {
        [SerializeField]
        protected T m_Value;

        public VolumeParameter()
        {
        }

        protected VolumeParameter(T value, bool overrideState)
        {
            m_Value = value;
            this.overrideState = overrideState;
        }

        public virtual T value
        {
            get { return m_Value; }
            set { m_Value = value; }
        }

        public override void Override(object value)
        {
            overrideState = true;
            m_Value = (T)value;
        }

        public override string ToString() => $"{m_Value} ({(overrideState ? "override" : "default")})";
    }
}
