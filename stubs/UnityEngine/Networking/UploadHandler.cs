// Stand-in for UnityEngine.Networking.UploadHandler (Unity networking): the body a web request sends.
namespace UnityEngine.Networking
{
    public class UploadHandler
    {
        public byte[] data { get; protected set; }
    }
}
