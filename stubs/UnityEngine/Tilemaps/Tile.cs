// Stand-in for UnityEngine.Tilemaps.Tile (Unity engine): a tile asset with a colour.
namespace UnityEngine.Tilemaps
{
    public class Tile : TileBase
    {
        public Color color = Color.white;
    }
}
