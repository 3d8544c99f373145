// Stand-in for UnityEngine.BoundsInt (Unity engine): integer box of cells given by position and size.
using System;
using Newtonsoft.Json;

namespace UnityEngine
{
    [Serializable]
    public struct BoundsInt : IEquatable<BoundsInt>
    {
        private Vector3Int _position;
        private Vector3Int _size;

        public BoundsInt(Vector3Int position, Vector3Int size)
        {
            _position = position;
            _size = size;
        }

        public BoundsInt(int xMin, int yMin, int zMin, int sizeX, int sizeY, int sizeZ)
            : this(new Vector3Int(xMin, yMin, zMin), new Vector3Int(sizeX, sizeY, sizeZ))
        {
        }

        public Vector3Int position
        {
            get => _position;
            set => _position = value;
        }

        public Vector3Int size
        {
            get => _size;
            set => _size = value;
        }

        [JsonIgnore]
        public int x => _position.x;

        [JsonIgnore]
        public int y => _position.y;

        [JsonIgnore]
        public int z => _position.z;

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

        [JsonIgnore]
        public int zMin => Math.Min(_position.z, _position.z + _size.z);

        [JsonIgnore]
        public int zMax => Math.Max(_position.z, _position.z + _size.z);

        [JsonIgnore]
        public Vector3Int min => new Vector3Int(xMin, yMin, zMin);

        [JsonIgnore]
        public Vector3Int max => new Vector3Int(xMax, yMax, zMax);

        /// <summary>True when the cell lies inside (max edges excluded).</summary>
        public bool Contains(Vector3Int position)
        {
            return position.x >= xMin && position.y >= yMin && position.z >= zMin && position.x < xMax
                && position.y < yMax && position.z < zMax;
        }

        public static bool operator ==(BoundsInt lhs, BoundsInt rhs) => lhs._position == rhs._position && lhs._size == rhs._size;

        public static bool operator !=(BoundsInt lhs, BoundsInt rhs) => !(lhs == rhs);

        public bool Equals(BoundsInt other) => this == other;

        public override bool Equals(object other) => other is BoundsInt b && Equals(b);

        public override int GetHashCode() => _position.GetHashCode() ^ (_size.GetHashCode() << 2);

        public override string ToString() => "Position: " + _position + ", Size: " + _size;
    }
}
