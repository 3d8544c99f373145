// Stand-in for UnityEngine.ForceMode2D (Unity 2D physics): how AddForce applies a force.
namespace UnityEngine
{
    public enum ForceMode2D
    {
        Force = 0,
        Impulse = 1
    }
}
