// Stand-in for Proyecto26.RequestHelper (REST client): what a request sends: address, method, headers and a body
// (an object serialised with JsonUtility).
using System.Collections.Generic;

namespace Proyecto26
{
    public class RequestHelper
    {
        public string Uri { get; set; }

        public string Method { get; set; }

        public Dictionary<string, string> Headers { get; set; }

        /// <summary>An object sent as the JsonUtility JSON of its serialised fields.</summary>
        public object Body { get; set; }
    }
}
