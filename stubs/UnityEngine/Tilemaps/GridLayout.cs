// Stand-in for UnityEngine.GridLayout (Unity engine): base of grids and tilemaps.
namespace UnityEngine
{
    public class GridLayout : Behaviour
    {
    }
}
