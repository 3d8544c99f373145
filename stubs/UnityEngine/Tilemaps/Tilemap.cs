// Stand-in for UnityEngine.Tilemaps.Tilemap (Unity engine): tiles and per-cell colours kept in dictionaries by cell;
// cellBounds is computed from the cells that hold tiles.
using System.Collections.Generic;

namespace UnityEngine.Tilemaps
{
    public class Tilemap : GridLayout
    {
        private readonly Dictionary<Vector3Int, TileBase> _tiles = new Dictionary<Vector3Int, TileBase>();
        private readonly Dictionary<Vector3Int, Color> _colors = new Dictionary<Vector3Int, Color>();

        /// <summary>The smallest box holding every cell with a tile (size 0 when empty).</summary>
        public BoundsInt cellBounds
        {
            get
            {
                if (_tiles.Count == 0)
                {
                    return new BoundsInt(Vector3Int.zero, Vector3Int.zero);
                }
                bool first = true;
                Vector3Int min = Vector3Int.zero;
                Vector3Int max = Vector3Int.zero;
                foreach (var cell in _tiles.Keys)
                {
                    if (first)
                    {
                        min = cell;
                        max = cell;
                        first = false;
                        continue;
                    }
                    min = new Vector3Int(Mathf.Min(min.x, cell.x), Mathf.Min(min.y, cell.y), Mathf.Min(min.z, cell.z));
                    max = new Vector3Int(Mathf.Max(max.x, cell.x), Mathf.Max(max.y, cell.y), Mathf.Max(max.z, cell.z));
                }
                return new BoundsInt(min, max - min + Vector3Int.one);
            }
        }

        public TileBase GetTile(Vector3Int position)
        {
            return _tiles.TryGetValue(position, out TileBase tile) && tile != null ? tile : null;
        }

        /// <summary>Setting null removes the tile (and its colour).</summary>
        public void SetTile(Vector3Int position, TileBase tile)
        {
            if (tile == null)
            {
                _tiles.Remove(position);
                _colors.Remove(position);
                return;
            }
            _tiles[position] = tile;
        }

        public void SetColor(Vector3Int position, Color color)
        {
            if (!_tiles.ContainsKey(position))
            {
                return;
            }
            _colors[position] = color;
        }

        /// <summary>The colour set on the cell, else the tile's own colour, else white.</summary>
        public Color GetColor(Vector3Int position)
        {
            if (_colors.TryGetValue(position, out Color c))
            {
                return c;
            }
            return GetTile(position) is Tile tile ? tile.color : Color.white;
        }
    }
}
