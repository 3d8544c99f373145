// Stand-in for UnityEngine.Tilemaps.TileBase (Unity engine): base of tile assets.
namespace UnityEngine.Tilemaps
{
    public class TileBase : ScriptableObject
    {
    }
}
