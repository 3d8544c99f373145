// Stand-in for UnityEngine.Networking.UnityWebRequest (Unity networking): real HTTP through one shared HttpClient.
// SendWebRequest starts the call on the thread pool; its outcome (responseCode, body, error, result) is published
// on the main thread, at the earliest in the frame after the send, when isDone is read or by the frame loop.
using System;
using System.Collections.Generic;
using System.Net.Http;
using System.Threading;
using System.Threading.Tasks;

namespace UnityEngine.Networking
{
    /// <summary>
    /// Sends real HTTP through one shared HttpClient and publishes the outcome on the main thread,
    /// no sooner than the frame after sending. Unlike Unity's class, it is not IDisposable, so it
    /// cannot be placed in a using statement.
    /// </summary>
    public class UnityWebRequest
    {
        private static readonly HttpClient s_client = new HttpClient(new SocketsHttpHandler { UseCookies = false })
        {
            Timeout = Timeout.InfiniteTimeSpan
        };

        private readonly Dictionary<string, string> _requestHeaders = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);
        private Task<Outcome> _task;
        private UnityWebRequestAsyncOperation _operation;
        private int _sentFrame;
        private bool _published;

        /// <summary>
        /// Unity's Result also has DataProcessingError, which this stub lacks.
        /// </summary>
        public enum Result
        {
            InProgress,
            Success,
            ConnectionError,
            ProtocolError
        }

        public UnityWebRequest(string url, string method)
        {
            this.url = url;
            this.method = method;
        }

        public string url { get; }

        public string method { get; }

        public UploadHandler uploadHandler { get; set; }

        public DownloadHandler downloadHandler { get; set; }

        public long responseCode { get; private set; }

        public string error { get; private set; }

        public Result result { get; private set; } = Result.InProgress;

        public static UnityWebRequest Delete(string uri)
        {
            return new UnityWebRequest(uri, "DELETE");
        }

        public static UnityWebRequest Post(string uri, WWWForm formData)
        {
            var request = new UnityWebRequest(uri, "POST")
            {
                uploadHandler = new UploadHandlerRaw(formData.data),
                downloadHandler = new DownloadHandlerBuffer()
            };
            request.SetRequestHeader("Content-Type", "application/x-www-form-urlencoded");
            return request;
        }

        /// <summary>
        /// Spaces become %20 here, whereas Unity's EscapeURL writes them as plus signs.
        /// </summary>
        public static string EscapeURL(string s)
        {
            return Uri.EscapeDataString(s);
        }

        public void SetRequestHeader(string name, string value)
        {
            _requestHeaders[name] = value;
        }

        /// <summary>Starts the HTTP call on the thread pool; the operation completes in a later frame.</summary>
        public UnityWebRequestAsyncOperation SendWebRequest()
        {
            // Sending again is not refused here, whereas Unity throws InvalidOperationException
            // for a request that was already sent.
            _operation = new UnityWebRequestAsyncOperation(this);
            _sentFrame = Time.frameCount;
            _task = Task.Run(Execute);
            WebRequestRunner.Add(this);
            return _operation;
        }

        internal Task PendingTask => _task;

        /// <summary>Publishes the outcome once the call has finished and a frame has passed since the send.
        /// Called on the main thread only (isDone readers and the frame loop).</summary>
        internal void Poll()
        {
            if (_published || _task == null || !_task.IsCompleted || Time.frameCount <= _sentFrame)
            {
                return;
            }
            _published = true;
            Outcome outcome = _task.Result;
            if (outcome.NetworkError != null)
            {
                responseCode = 0;
                result = Result.ConnectionError;
                error = outcome.NetworkError;
            }
            else
            {
                responseCode = outcome.Status;
                if (outcome.Status >= 400)
                {
                    result = Result.ProtocolError;
                    error = "HTTP/1.1 " + outcome.Status + " " + outcome.Reason;
                }
                else
                {
                    result = Result.Success;
                    error = null;
                }
                downloadHandler?.Receive(outcome.Body);
            }
            WebRequestRunner.Remove(this);
            _operation.Complete();
        }

        private HttpRequestMessage BuildMessage()
        {
            var message = new HttpRequestMessage(new HttpMethod(method), new Uri(url, UriKind.Absolute));
            if (uploadHandler != null)
            {
                message.Content = new ByteArrayContent(uploadHandler.data);
            }
            foreach (var header in _requestHeaders)
            {
                // Content headers (Content-Type...) go on the body; without a body they are dropped.
                if (!message.Headers.TryAddWithoutValidation(header.Key, header.Value))
                {
                    message.Content?.Headers.TryAddWithoutValidation(header.Key, header.Value);
                }
            }
            return message;
        }

        private async Task<Outcome> Execute()
        {
            try
            {
                using (var message = BuildMessage())
                using (var response = await s_client.SendAsync(message).ConfigureAwait(false))
                {
                    return new Outcome
                    {
                        Status = (int)response.StatusCode,
                        Reason = response.ReasonPhrase ?? response.StatusCode.ToString(),
                        Body = await response.Content.ReadAsByteArrayAsync().ConfigureAwait(false)
                    };
                }
            }
            catch (HttpRequestException)
            {
                return new Outcome { NetworkError = "Cannot connect to destination host" };
            }
            catch (Exception e)
            {
                return new Outcome { NetworkError = e.Message };
            }
        }

        private sealed class Outcome
        {
            public int Status;
            public string Reason;
            public byte[] Body;
            public string NetworkError;
        }
    }
}
