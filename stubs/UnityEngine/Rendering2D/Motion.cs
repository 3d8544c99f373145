// Stand-in for UnityEngine.Motion (Unity engine): base of animation assets.
namespace UnityEngine
{
    public class Motion : Object
    {
    }
}
