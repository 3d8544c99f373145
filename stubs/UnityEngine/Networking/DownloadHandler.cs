// Stand-in for UnityEngine.Networking.DownloadHandler (Unity networking): receives the body of a web request
// once it has completed (on the main thread) and hands it out as UTF-8 text.
using System.Text;

namespace UnityEngine.Networking
{
    public class DownloadHandler
    {
        private byte[] _data;

        /// <summary>The body as UTF-8 text; empty until something was received.</summary>
        public string text => _data == null ? string.Empty : Encoding.UTF8.GetString(_data);

        internal void Receive(byte[] body)
        {
            _data = body;
        }
    }
}
