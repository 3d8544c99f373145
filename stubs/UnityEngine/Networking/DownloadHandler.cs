// Stand-in for UnityEngine.Networking.DownloadHandler (Unity networking): receives the body of a web request
// once it has completed (on the main thread) and hands it out as bytes or UTF-8 text.
using System;
using System.Text;

namespace UnityEngine.Networking
{
    public class DownloadHandler : IDisposable
    {
        private byte[] _data;

        public bool isDone { get; private set; }

        public byte[] data => _data;

        /// <summary>The body as UTF-8 text; empty until something was received.</summary>
        public string text => _data == null ? string.Empty : Encoding.UTF8.GetString(_data);

        public string error { get; internal set; }

        internal virtual void Receive(byte[] body)
        {
            _data = body ?? Array.Empty<byte>();
            isDone = true;
        }

        public virtual void Dispose()
        {
        }
    }
}
