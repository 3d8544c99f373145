// Stand-in for UnityEngine.ICanvasRaycastFilter (Unity engine UI module): a component that can refuse pointer hits.
namespace UnityEngine
{
    public interface ICanvasRaycastFilter
    {
        bool IsRaycastLocationValid(Vector2 sp, Camera eventCamera);
    }
}
