// Stand-in for UnityEngine.LayerMask (Unity engine): bit mask of layers, int conversions and a small layer-name registry.
using System;
using System.Collections.Generic;

namespace UnityEngine
{
    [Serializable]
    public struct LayerMask
    {
        /// <summary>Layer names by index: Unity's built-in layers; project layers are added with RegisterLayer.</summary>
        private static readonly Dictionary<int, string> LayerNames = new Dictionary<int, string>
        {
            { 0, "Default" },
            { 1, "TransparentFX" },
            { 2, "Ignore Raycast" },
            { 4, "Water" },
            { 5, "UI" },
        };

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

        /// <summary>Index of the named layer, or -1 when no layer has that name.</summary>
        public static int NameToLayer(string layerName)
        {
            foreach (KeyValuePair<int, string> pair in LayerNames)
            {
                if (pair.Value == layerName)
                {
                    return pair.Key;
                }
            }
            return -1;
        }

        /// <summary>Name of the layer, or an empty string for an unnamed layer.</summary>
        public static string LayerToName(int layer)
        {
            return LayerNames.TryGetValue(layer, out string name) ? name : string.Empty;
        }

        /// <summary>Mask with the bits of the named layers set; unknown names are skipped.</summary>
        public static int GetMask(params string[] layerNames)
        {
            if (layerNames == null)
            {
                throw new ArgumentNullException(nameof(layerNames));
            }
            int mask = 0;
            foreach (string layerName in layerNames)
            {
                int layer = NameToLayer(layerName);
                if (layer != -1)
                {
                    mask |= 1 << layer;
                }
            }
            return mask;
        }

        /// <summary>Names a layer (0..31), as the project's tag and layer settings would. For the engine stand-in.</summary>
        internal static void RegisterLayer(int layer, string layerName)
        {
            if (layer < 0 || layer > 31)
            {
                throw new ArgumentOutOfRangeException(nameof(layer), "Layers are numbered 0 to 31.");
            }
            LayerNames[layer] = layerName;
        }
    }
}
