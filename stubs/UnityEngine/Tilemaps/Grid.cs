// Stand-in for UnityEngine.Grid (Unity engine): a rectangular cell layout in its transform's space. Cell n starts at
// n * cellSize; conversions go through the transform, with real maths.
namespace UnityEngine
{
    public class Grid : GridLayout
    {
        [SerializeField]
        private Vector3 m_CellSize = new Vector3(1f, 1f, 0f);

        public Vector3Int WorldToCell(Vector3 position)
        {
            Vector3 local = transform.InverseTransformPoint(position);
            return new Vector3Int(
                CellIndex(local.x, m_CellSize.x),
                CellIndex(local.y, m_CellSize.y),
                CellIndex(local.z, m_CellSize.z));
        }

        /// <summary>The world position of the cell's centre (z stays on the cell's plane).</summary>
        public Vector3 GetCellCenterWorld(Vector3Int position)
        {
            var center = new Vector3(position.x + 0.5f, position.y + 0.5f, position.z + 0.5f);
            return transform.TransformPoint(Vector3.Scale(center, m_CellSize));
        }

        private static int CellIndex(float coordinate, float cellSize)
        {
            if (cellSize == 0f)
            {
                return 0;
            }
            // A small tolerance so a point exactly on a cell edge (after float maths) lands in the right cell.
            return Mathf.FloorToInt(coordinate / cellSize + 1e-5f);
        }
    }
}
