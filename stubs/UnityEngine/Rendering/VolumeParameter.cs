// Stand-in for UnityEngine.Rendering.VolumeParameter<T> (Unity engine): a volume setting's value.
using System;

namespace UnityEngine.Rendering
{
    /// <summary>
    /// Unlike Unity's, this parameter keeps no overrideState beside its value.
    /// </summary>
    [Serializable]
    public class VolumeParameter<T>
    {
        [SerializeField]
        protected T m_Value;

        public VolumeParameter()
        {
        }

        protected VolumeParameter(T value)
        {
            m_Value = value;
        }

        public virtual T value
        {
            get { return m_Value; }
            set { m_Value = value; }
        }
    }
}
