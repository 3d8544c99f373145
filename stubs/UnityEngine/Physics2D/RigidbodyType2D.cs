// Stand-in for UnityEngine.RigidbodyType2D (Unity 2D physics): how a body is moved.
namespace UnityEngine
{
    public enum RigidbodyType2D
    {
        Dynamic = 0,
        Kinematic = 1,
        Static = 2
    }
}
