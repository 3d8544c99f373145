// Stand-in for UnityEngine.BoundsInt (Unity engine): integer box of cells given by position and size.
using System;
using Newtonsoft.Json;

namespace UnityEngine
{
    [Serializable]
    public struct BoundsInt
    {
        private Vector3Int _position;
        private Vector3Int _size;

        public BoundsInt(Vector3Int position, Vector3Int size)
        {
            _position = position;
            _size = size;
        }

        /// <summary>Lowest cell coordinate on X (inclusive).</summary>
        [JsonIgnore]
        public int xMin => Math.Min(_position.x, _position.x + _size.x);

        /// <summary>One past the highest cell coordinate on X (exclusive).</summary>
        [JsonIgnore]
        public int xMax => Math.Max(_position.x, _position.x + _size.x);

        [JsonIgnore]
        public int yMin => Math.Min(_position.y, _position.y + _size.y);

        [JsonIgnore]
        public int yMax => Math.Max(_position.y, _position.y + _size.y);
    }
}
