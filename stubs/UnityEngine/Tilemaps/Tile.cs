// Stand-in for UnityEngine.Tilemaps.Tile (Unity engine): a tile asset with a sprite and colour.
namespace UnityEngine.Tilemaps
{
    public class Tile : TileBase
    {
        public Sprite sprite;

        public Color color = Color.white;
    }
}
