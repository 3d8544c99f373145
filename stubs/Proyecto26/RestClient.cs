// Stand-in for Proyecto26.RestClient (REST client): sends a RequestHelper through UnityWebRequest and settles a
// promise in the frame loop (a hidden runner's coroutine): resolved with the response on success, rejected with
// a RequestException on a network or HTTP error.
using System;
using System.Collections;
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
            var promise = new Promise<ResponseHelper>();
            UnityWebRequest request;
            try
            {
                request = Build(options);
            }
            catch (Exception e)
            {
                promise.Reject(e);
                return promise;
            }
            RestClientRunner.Run(Send(request, promise));
            return promise;
        }

        private static UnityWebRequest Build(RequestHelper options)
        {
            var request = new UnityWebRequest(options.Uri, string.IsNullOrEmpty(options.Method) ? UnityWebRequest.kHttpVerbGET : options.Method)
            {
                downloadHandler = new DownloadHandlerBuffer()
            };
            byte[] body = options.BodyRaw;
            if (body == null && options.BodyString != null)
            {
                body = Encoding.UTF8.GetBytes(options.BodyString);
            }
            if (body == null && options.Body != null)
            {
                body = Encoding.UTF8.GetBytes(JsonUtility.ToJson(options.Body));
            }
            if (body != null)
            {
                request.uploadHandler = new UploadHandlerRaw(body) { contentType = options.ContentType };
            }
            if (options.Headers != null)
            {
                foreach (var header in options.Headers)
                {
                    request.SetRequestHeader(header.Key, header.Value);
                }
            }
            if (options.Timeout.HasValue)
            {
                request.timeout = options.Timeout.Value;
            }
            options.Request = request;
            return request;
        }

        private static IEnumerator Send(UnityWebRequest request, Promise<ResponseHelper> promise)
        {
            yield return request.SendWebRequest();
            var response = new ResponseHelper(request);
            if (request.result == UnityWebRequest.Result.Success)
            {
                promise.Resolve(response);
            }
            else
            {
                bool isHttpError = request.result == UnityWebRequest.Result.ProtocolError;
                bool isNetworkError = request.result == UnityWebRequest.Result.ConnectionError;
                promise.Reject(new RequestException(request.error, isHttpError, isNetworkError, request.responseCode, response.Text));
            }
        }
    }
}
