// Stand-in for Proyecto26.RequestHelper (REST client): what a request sends: address, method, headers, body
// (an object serialised with JsonUtility, a string or raw bytes), content type and timeout.
using System.Collections.Generic;

namespace Proyecto26
{
    public class RequestHelper
    {
        public string Uri { get; set; }

        /// <summary>HTTP method; GET when empty.</summary>
        public string Method { get; set; }

        public Dictionary<string, string> Headers { get; set; } = new Dictionary<string, string>();

        /// <summary>An object sent as the JsonUtility JSON of its serialised fields.</summary>
        public object Body { get; set; }

        public string BodyString { get; set; }

        public byte[] BodyRaw { get; set; }

        /// <summary>Content type of the body when the headers name none.</summary>
        public string ContentType { get; set; } = "application/json";

        /// <summary>Seconds before the request is given up; null or 0: no limit.</summary>
        public int? Timeout { get; set; }

        /// <summary>The request of the last send (set by RestClient).</summary>
        public UnityEngine.Networking.UnityWebRequest Request { get; internal set; }
    }
}
