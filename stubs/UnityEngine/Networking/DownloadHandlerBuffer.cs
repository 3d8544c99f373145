// Stand-in for UnityEngine.Networking.DownloadHandlerBuffer (Unity networking): keeps the whole body in memory.
namespace UnityEngine.Networking
{
    public class DownloadHandlerBuffer : DownloadHandler
    {
    }
}
