// Stand-in for UnityEngine.Networking.UploadHandlerRaw (Unity networking): sends the given bytes as the body.
namespace UnityEngine.Networking
{
    public class UploadHandlerRaw : UploadHandler
    {
        public UploadHandlerRaw(byte[] data)
        {
            this.data = data;
        }
    }
}
