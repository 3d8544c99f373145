/*
 * Swaps every occupied cell on layer z=0 of a tilemap for one tile and tint, spreading the work
 * over time. The coroutine walks the rows from top to bottom, and each row from left to right. It
 * pauses changeInterval seconds after every maxChangesPerFrame swaps.
 */
using System.Collections;
using UnityEngine;
using UnityEngine.Tilemaps;

namespace _16BitRemnants.Scripts.Environment
{
    public class TileChangerController : MonoBehaviour
    {
        [SerializeField] private Tilemap tilemap;
        [SerializeField] private TileBase newTile;
        
        [SerializeField] private Color newColor = Color.white;
        [SerializeField] private float changeInterval = 0.1f;
        [SerializeField] private int maxChangesPerFrame = 10;
        [SerializeField] private bool test;

        private void Start()
        {
            if (test)
            {
                ChangeTiles();
            }
        }

        public void ChangeTiles()
        {
            StartCoroutine(ChangeTilesProgressively());
        }

        private IEnumerator ChangeTilesProgressively()
        {
            BoundsInt bounds = tilemap.cellBounds;
            int changes = 0;

            // The maxima of cellBounds are exclusive, so the top row is yMax - 1.
            for (int y = bounds.yMax - 1; y >= bounds.yMin; y--)
            {
                for (int x = bounds.xMin; x < bounds.xMax; x++)
                {
                    Vector3Int position = new Vector3Int(x, y, 0);
                    if (tilemap.GetTile(position) != null)
                    {
                        tilemap.SetTile(position, newTile);
                        tilemap.SetColor(position, newColor);
                        changes++;

                        // With 10 swaps per batch and 25 occupied cells, it waits after the 10th
                        // and 20th swaps, and the last 5 finish without a wait.
                        if (changes >= maxChangesPerFrame)
                        {
                            changes = 0;
                            yield return new WaitForSeconds(changeInterval);
                        }
                    }
                }
            }
        }

        private void OnDisable()
        {
            // Disabling the component mid-run halts the coroutine, and the cells not yet reached
            // keep their old tile.
            StopAllCoroutines();
        }
    }
}
