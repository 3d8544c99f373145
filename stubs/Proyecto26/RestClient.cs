// Stand-in for Proyecto26.RestClient (REST client): sends a RequestHelper through UnityWebRequest and settles a
// promise on the frame loop when the request completes: resolved with the response on success, rejected with a
// RequestException on a network or HTTP error.
using System.Text;
using RSG;
using UnityEngine;
using UnityEngine.Networking;

namespace Proyecto26
{
    public static class RestClient
    {
        public static IPromise<ResponseHelper> Request(RequestHelper options)
        {
            var request = new UnityWebRequest(options.Uri, options.Method)
            {
                downloadHandler = new DownloadHandlerBuffer()
            };
            if (options.Body != null)
            {
                request.uploadHandler = new UploadHandlerRaw(Encoding.UTF8.GetBytes(JsonUtility.ToJson(options.Body)));
            }
            foreach (var header in options.Headers)
            {
                request.SetRequestHeader(header.Key, header.Value);
            }
            var promise = new Promise<ResponseHelper>();
            request.SendWebRequest().completed += _ =>
            {
                string text = request.downloadHandler.text;
                if (request.result == UnityWebRequest.Result.Success)
                {
                    promise.Resolve(new ResponseHelper(text));
                }
                else
                {
                    bool isHttpError = request.result == UnityWebRequest.Result.ProtocolError;
                    bool isNetworkError = request.result == UnityWebRequest.Result.ConnectionError;
                    promise.Reject(new RequestException(request.error, isHttpError, isNetworkError, request.responseCode, text));
                }
            };
            return promise;
        }
    }
}
