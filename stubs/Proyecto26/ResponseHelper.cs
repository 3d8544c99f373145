// Stand-in for Proyecto26.ResponseHelper (REST client): what came back for a request.
using System.Collections.Generic;
using UnityEngine.Networking;

namespace Proyecto26
{
    public class ResponseHelper
    {
        public ResponseHelper(UnityWebRequest request)
        {
            Request = request;
            StatusCode = request.responseCode;
            Data = request.downloadHandler?.data;
            Text = request.downloadHandler != null ? request.downloadHandler.text : string.Empty;
            Error = request.error;
            Headers = request.GetResponseHeaders() ?? new Dictionary<string, string>();
        }

        public UnityWebRequest Request { get; }

        public long StatusCode { get; }

        public byte[] Data { get; }

        public string Text { get; }

        public string Error { get; }

        public Dictionary<string, string> Headers { get; }

        public override string ToString()
        {
            return "StatusCode: " + StatusCode + ", Text: " + Text;
        }
    }
}
