// Stand-in for UnityEngine.LayerMask (Unity engine): bit mask of layers and its int conversions.
using System;

namespace UnityEngine
{
    [Serializable]
    public struct LayerMask
    {
        private int _mask;

        public int value
        {
            get => _mask;
            set => _mask = value;
        }

        public static implicit operator int(LayerMask mask) => mask._mask;

        public static implicit operator LayerMask(int intVal)
        {
            LayerMask mask = default;
            mask._mask = intVal;
            return mask;
        }
    }
}
