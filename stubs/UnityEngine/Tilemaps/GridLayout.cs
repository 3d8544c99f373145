// Stand-in for UnityEngine.GridLayout (Unity engine): a rectangular cell layout in its transform's space. Cell n
// starts at n * (cellSize + cellGap); conversions go through the transform, with real maths.
namespace UnityEngine
{
    public class GridLayout : Behaviour
    {
        public Vector3 cellSize => LayoutCellSize;

        public Vector3 cellGap => LayoutCellGap;

        internal virtual Vector3 LayoutCellSize => new Vector3(1f, 1f, 0f);

        internal virtual Vector3 LayoutCellGap => Vector3.zero;

        private Vector3 Pitch => LayoutCellSize + LayoutCellGap;

        public Vector3Int LocalToCell(Vector3 localPosition)
        {
            Vector3 pitch = Pitch;
            return new Vector3Int(
                CellIndex(localPosition.x, pitch.x),
                CellIndex(localPosition.y, pitch.y),
                CellIndex(localPosition.z, pitch.z));
        }

        public Vector3 CellToLocal(Vector3Int cellPosition)
        {
            Vector3 pitch = Pitch;
            return new Vector3(cellPosition.x * pitch.x, cellPosition.y * pitch.y, cellPosition.z * pitch.z);
        }

        public Vector3 LocalToWorld(Vector3 localPosition)
        {
            return transform != null ? transform.TransformPoint(localPosition) : localPosition;
        }

        public Vector3 WorldToLocal(Vector3 worldPosition)
        {
            return transform != null ? transform.InverseTransformPoint(worldPosition) : worldPosition;
        }

        public Vector3Int WorldToCell(Vector3 position)
        {
            return LocalToCell(WorldToLocal(position));
        }

        public Vector3 CellToWorld(Vector3Int cellPosition)
        {
            return LocalToWorld(CellToLocal(cellPosition));
        }

        /// <summary>The world position of the cell's centre (z stays on the cell's plane).</summary>
        public virtual Vector3 GetCellCenterWorld(Vector3Int position)
        {
            return LocalToWorld(GetCellCenterLocal(position));
        }

        public Vector3 GetCellCenterLocal(Vector3Int position)
        {
            Vector3 size = LayoutCellSize;
            return CellToLocal(position) + new Vector3(size.x * 0.5f, size.y * 0.5f, size.z * 0.5f);
        }

        private static int CellIndex(float coordinate, float pitch)
        {
            if (pitch == 0f)
            {
                return 0;
            }
            // A small tolerance so a point exactly on a cell edge (after float maths) lands in the right cell.
            return Mathf.FloorToInt(coordinate / pitch + 1e-5f);
        }
    }
}
