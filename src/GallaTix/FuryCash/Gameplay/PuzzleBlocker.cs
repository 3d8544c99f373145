using System.Collections.Generic;
using UnityEngine;

namespace GallaTix.FuryCash.Gameplay
{
    /// <summary>
    /// A fixed obstacle of a ScrapYardPuzzleController grid: the cells its collider covers cannot
    /// take a pushed block. Without a collider it blocks the cell its pivot stands on.
    /// </summary>
    public class PuzzleBlocker : MonoBehaviour
    {
        /// <summary>
        /// Keeps a collider that only touches a cell's edge from claiming the cell beside it.
        /// </summary>
        private const float EdgeInset = 0.001f;

        [SerializeField] private Collider2D blockerCollider;

        /// <summary>
        /// Fills cells with every cell this blocker covers. The list is cleared first, because the
        /// controller hands the same list to each blocker. An inactive blocker covers nothing.
        /// </summary>
        public void GetOccupiedCells(ScrapYardPuzzleController controller, List<Vector2Int> cells)
        {
            cells.Clear();

            if (!gameObject.activeInHierarchy)
                return;

            if (blockerCollider == null)
                blockerCollider = GetComponent<Collider2D>();

            if (blockerCollider == null || !blockerCollider.enabled)
            {
                cells.Add(controller.WorldToCell(transform.position));
                return;
            }

            Bounds bounds = blockerCollider.bounds;
            Vector3 min = bounds.min;
            Vector3 max = bounds.max;

            // A collider thinner than twice the inset (a point or a line) still claims its cell.
            float insetX = Mathf.Min(EdgeInset, (max.x - min.x) * 0.5f);
            float insetY = Mathf.Min(EdgeInset, (max.y - min.y) * 0.5f);
            Vector2Int minCell = controller.WorldToCell(new Vector3(min.x + insetX, min.y + insetY, min.z));
            Vector2Int maxCell = controller.WorldToCell(new Vector3(max.x - insetX, max.y - insetY, max.z));

            for (int x = Mathf.Min(minCell.x, maxCell.x); x <= Mathf.Max(minCell.x, maxCell.x); x++)
            {
                for (int y = Mathf.Min(minCell.y, maxCell.y); y <= Mathf.Max(minCell.y, maxCell.y); y++)
                    cells.Add(new Vector2Int(x, y));
            }
        }
    }
}
