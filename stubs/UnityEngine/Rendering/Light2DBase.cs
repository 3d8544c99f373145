// Stand-in for UnityEngine.Rendering.Universal.Light2DBase (URP): base of 2D lights.
namespace UnityEngine.Rendering.Universal
{
    public class Light2DBase : MonoBehaviour
    {
    }
}
