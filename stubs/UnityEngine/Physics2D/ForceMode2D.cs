// Stand-in for UnityEngine.ForceMode2D (Unity 2D physics): how AddForce applies a force; the game gives impulses.
namespace UnityEngine
{
    public enum ForceMode2D
    {
        Impulse = 1
    }
}
