// Stand-in for UnityEngine.PolygonCollider2D (Unity 2D physics): the game only tests for this collider type, so
// it has no path of its own and is searched like a bare Collider2D.
namespace UnityEngine
{
    public class PolygonCollider2D : Collider2D
    {
    }
}
