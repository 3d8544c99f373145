// Stand-in for UnityEngine.Networking.DownloadHandlerBuffer (Unity networking): keeps the whole body in memory.
namespace UnityEngine.Networking
{
    public class DownloadHandlerBuffer : DownloadHandler
    {
        public DownloadHandlerBuffer()
        {
        }

        public static string GetContent(UnityWebRequest www)
        {
            return www.downloadHandler != null ? www.downloadHandler.text : string.Empty;
        }
    }
}
