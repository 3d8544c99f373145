// Stand-in for UnityEngine.Networking.UploadHandler (Unity networking): the body a web request sends and its
// content type (used when no Content-Type header was set on the request).
using System;

namespace UnityEngine.Networking
{
    public class UploadHandler : IDisposable
    {
        internal byte[] _data;

        public byte[] data => _data;

        public string contentType { get; set; } = "application/octet-stream";

        public float progress { get; internal set; }

        public virtual void Dispose()
        {
        }
    }
}
