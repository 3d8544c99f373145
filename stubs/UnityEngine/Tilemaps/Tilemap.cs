// Stand-in for UnityEngine.Tilemaps.Tilemap (Unity engine): tiles and per-cell colours kept in dictionaries by cell.
// Its layout (cell size and gap) is that of the Grid above it; cellBounds is computed from the cells that hold tiles.
using System.Collections.Generic;

namespace UnityEngine.Tilemaps
{
    public class Tilemap : GridLayout
    {
        private readonly Dictionary<Vector3Int, TileBase> _tiles = new Dictionary<Vector3Int, TileBase>();
        private readonly Dictionary<Vector3Int, Color> _colors = new Dictionary<Vector3Int, Color>();

        public Color color { get; set; } = Color.white;

        public Vector3 tileAnchor { get; set; } = new Vector3(0.5f, 0.5f, 0f);

        public Grid layoutGrid => gameObject != null ? gameObject.GetComponentInParent<Grid>(true) : null;

        internal override Vector3 LayoutCellSize
        {
            get
            {
                Grid grid = layoutGrid;
                return grid != null ? grid.cellSize : base.LayoutCellSize;
            }
        }

        internal override Vector3 LayoutCellGap
        {
            get
            {
                Grid grid = layoutGrid;
                return grid != null ? grid.cellGap : base.LayoutCellGap;
            }
        }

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

        public int GetUsedTilesCount()
        {
            return new HashSet<TileBase>(_tiles.Values).Count;
        }

        public TileBase GetTile(Vector3Int position)
        {
            return _tiles.TryGetValue(position, out TileBase tile) && tile != null ? tile : null;
        }

        public T GetTile<T>(Vector3Int position) where T : TileBase
        {
            return GetTile(position) as T;
        }

        public bool HasTile(Vector3Int position)
        {
            return GetTile(position) != null;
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

        public void ClearAllTiles()
        {
            _tiles.Clear();
            _colors.Clear();
        }

        public override Vector3 GetCellCenterWorld(Vector3Int position)
        {
            Vector3 size = LayoutCellSize;
            Vector3 anchor = tileAnchor;
            return LocalToWorld(CellToLocal(position) + new Vector3(size.x * anchor.x, size.y * anchor.y, size.z * anchor.z));
        }
    }
}
