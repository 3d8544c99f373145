// Stand-in for UnityEngine.Networking.UnityWebRequest (Unity networking): real HTTP through one shared HttpClient.
// SendWebRequest starts the call on the thread pool; its outcome (responseCode, body, error, result) is published
// on the main thread, at the earliest in the frame after the send, when isDone is read or by the frame loop.
using System;
using System.Collections.Generic;
using System.Net;
using System.Net.Http;
using System.Net.Sockets;
using System.Threading;
using System.Threading.Tasks;

namespace UnityEngine.Networking
{
    public class UnityWebRequest : IDisposable
    {
        public const string kHttpVerbGET = "GET";
        public const string kHttpVerbHEAD = "HEAD";
        public const string kHttpVerbPOST = "POST";
        public const string kHttpVerbPUT = "PUT";
        public const string kHttpVerbCREATE = "CREATE";
        public const string kHttpVerbDELETE = "DELETE";

        private static readonly HttpClient s_client = new HttpClient(new SocketsHttpHandler { UseCookies = false })
        {
            Timeout = Timeout.InfiniteTimeSpan
        };

        private readonly Dictionary<string, string> _requestHeaders = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);
        private Dictionary<string, string> _responseHeaders;
        private Task<Outcome> _task;
        private CancellationTokenSource _cancel;
        private UnityWebRequestAsyncOperation _operation;
        private int _sentFrame;
        private bool _published;
        private volatile bool _aborted;

        public enum Result
        {
            InProgress,
            Success,
            ConnectionError,
            ProtocolError,
            DataProcessingError
        }

        public UnityWebRequest()
        {
            method = kHttpVerbGET;
        }

        public UnityWebRequest(string url) : this()
        {
            this.url = url;
        }

        public UnityWebRequest(string url, string method)
        {
            this.url = url;
            this.method = method;
        }

        public UnityWebRequest(string url, string method, DownloadHandler downloadHandler, UploadHandler uploadHandler)
            : this(url, method)
        {
            this.downloadHandler = downloadHandler;
            this.uploadHandler = uploadHandler;
        }

        public string url { get; set; }

        public Uri uri
        {
            get { return new Uri(url); }
            set { url = value.AbsoluteUri; }
        }

        public string method { get; set; }

        public UploadHandler uploadHandler { get; set; }

        public DownloadHandler downloadHandler { get; set; }

        /// <summary>Seconds before the call is given up (0: no limit).</summary>
        public int timeout { get; set; }

        public bool disposeUploadHandlerOnDispose { get; set; } = true;

        public bool disposeDownloadHandlerOnDispose { get; set; } = true;

        public long responseCode { get; private set; }

        public string error { get; private set; }

        public Result result { get; private set; } = Result.InProgress;

        public bool isDone
        {
            get
            {
                Poll();
                return _published;
            }
        }

        public bool isModifiable => _task == null;

        public float downloadProgress => isDone ? 1f : 0f;

        public float uploadProgress => isDone ? 1f : 0f;

        public ulong downloadedBytes => downloadHandler?.data == null ? 0UL : (ulong)downloadHandler.data.Length;

        public static UnityWebRequest Get(string uri)
        {
            return new UnityWebRequest(uri, kHttpVerbGET) { downloadHandler = new DownloadHandlerBuffer() };
        }

        public static UnityWebRequest Delete(string uri)
        {
            return new UnityWebRequest(uri, kHttpVerbDELETE);
        }

        public static UnityWebRequest Post(string uri, WWWForm formData)
        {
            var request = new UnityWebRequest(uri, kHttpVerbPOST)
            {
                uploadHandler = new UploadHandlerRaw(formData.data) { contentType = "application/x-www-form-urlencoded" },
                downloadHandler = new DownloadHandlerBuffer()
            };
            foreach (var header in formData.headers)
            {
                request.SetRequestHeader(header.Key, header.Value);
            }
            return request;
        }

        /// <summary>Posts the string as an url-encoded form body (UTF-8).</summary>
        public static UnityWebRequest Post(string uri, string postData)
        {
            return new UnityWebRequest(uri, kHttpVerbPOST)
            {
                uploadHandler = new UploadHandlerRaw(System.Text.Encoding.UTF8.GetBytes(postData ?? string.Empty)) { contentType = "application/x-www-form-urlencoded" },
                downloadHandler = new DownloadHandlerBuffer()
            };
        }

        public static UnityWebRequest Put(string uri, string bodyData)
        {
            return Put(uri, System.Text.Encoding.UTF8.GetBytes(bodyData ?? string.Empty));
        }

        public static UnityWebRequest Put(string uri, byte[] bodyData)
        {
            return new UnityWebRequest(uri, kHttpVerbPUT)
            {
                uploadHandler = new UploadHandlerRaw(bodyData),
                downloadHandler = new DownloadHandlerBuffer()
            };
        }

        public static string EscapeURL(string s)
        {
            return s == null ? null : Uri.EscapeDataString(s);
        }

        public static string UnEscapeURL(string s)
        {
            return s == null ? null : Uri.UnescapeDataString(s);
        }

        public void SetRequestHeader(string name, string value)
        {
            if (_task != null)
            {
                throw new InvalidOperationException("UnityWebRequest has already been sent; its request headers cannot be altered");
            }
            _requestHeaders[name] = value;
        }

        public string GetRequestHeader(string name)
        {
            return _requestHeaders.TryGetValue(name, out var value) ? value : null;
        }

        public string GetResponseHeader(string name)
        {
            Poll();
            return _responseHeaders != null && _responseHeaders.TryGetValue(name, out var value) ? value : null;
        }

        public Dictionary<string, string> GetResponseHeaders()
        {
            Poll();
            return _responseHeaders == null ? null : new Dictionary<string, string>(_responseHeaders, StringComparer.OrdinalIgnoreCase);
        }

        /// <summary>Starts the HTTP call on the thread pool; the operation completes in a later frame.</summary>
        public UnityWebRequestAsyncOperation SendWebRequest()
        {
            if (_task != null)
            {
                throw new InvalidOperationException("UnityWebRequest has already been sent; a request can only be sent once");
            }
            _operation = new UnityWebRequestAsyncOperation(this);
            _sentFrame = Time.frameCount;
            result = Result.InProgress;
            _cancel = new CancellationTokenSource();
            if (timeout > 0)
            {
                _cancel.CancelAfter(TimeSpan.FromSeconds(timeout));
            }
            HttpRequestMessage message;
            try
            {
                message = BuildMessage();
            }
            catch (Exception e) when (e is UriFormatException || e is ArgumentException || e is InvalidOperationException || e is FormatException)
            {
                var failed = new Outcome { NetworkError = "Cannot resolve destination host" };
                _task = Task.FromResult(failed);
                WebRequestRunner.Add(this);
                return _operation;
            }
            CancellationToken token = _cancel.Token;
            _task = Task.Run(() => Execute(message, token));
            WebRequestRunner.Add(this);
            return _operation;
        }

        /// <summary>Stops a call in flight; it completes as a connection error.</summary>
        public void Abort()
        {
            if (_task != null && !_task.IsCompleted)
            {
                _aborted = true;
                _cancel?.Cancel();
            }
        }

        public void Dispose()
        {
            Abort();
            if (disposeUploadHandlerOnDispose)
            {
                uploadHandler?.Dispose();
            }
            if (disposeDownloadHandlerOnDispose)
            {
                downloadHandler?.Dispose();
            }
            WebRequestRunner.Remove(this);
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
            Outcome outcome = _task.IsCompletedSuccessfully
                ? _task.Result
                : new Outcome { NetworkError = _task.Exception?.GetBaseException().Message ?? "Request aborted" };
            _responseHeaders = outcome.Headers;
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
            _operation?.Finish();
        }

        private HttpRequestMessage BuildMessage()
        {
            var message = new HttpRequestMessage(new HttpMethod(string.IsNullOrEmpty(method) ? kHttpVerbGET : method), new Uri(url, UriKind.Absolute));
            if (uploadHandler != null)
            {
                var content = new ByteArrayContent(uploadHandler.data ?? Array.Empty<byte>());
                if (!_requestHeaders.ContainsKey("Content-Type") && !string.IsNullOrEmpty(uploadHandler.contentType))
                {
                    content.Headers.TryAddWithoutValidation("Content-Type", uploadHandler.contentType);
                }
                message.Content = content;
            }
            foreach (var header in _requestHeaders)
            {
                if (message.Headers.TryAddWithoutValidation(header.Key, header.Value))
                {
                    continue;
                }
                // Content headers (Content-Type...) go on the body; without a body they are dropped.
                if (message.Content != null)
                {
                    message.Content.Headers.Remove(header.Key);
                    message.Content.Headers.TryAddWithoutValidation(header.Key, header.Value);
                }
            }
            return message;
        }

        private async Task<Outcome> Execute(HttpRequestMessage message, CancellationToken token)
        {
            try
            {
                using (message)
                using (var response = await s_client.SendAsync(message, HttpCompletionOption.ResponseContentRead, token).ConfigureAwait(false))
                {
                    byte[] body = await response.Content.ReadAsByteArrayAsync(token).ConfigureAwait(false);
                    var headers = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);
                    foreach (var header in response.Headers)
                    {
                        headers[header.Key] = string.Join(", ", header.Value);
                    }
                    foreach (var header in response.Content.Headers)
                    {
                        headers[header.Key] = string.Join(", ", header.Value);
                    }
                    return new Outcome
                    {
                        Status = (int)response.StatusCode,
                        Reason = response.ReasonPhrase ?? response.StatusCode.ToString(),
                        Body = body,
                        Headers = headers
                    };
                }
            }
            catch (OperationCanceledException)
            {
                return new Outcome { NetworkError = _aborted ? "Request aborted" : "Request timeout" };
            }
            catch (HttpRequestException e)
            {
                var socket = e.InnerException as SocketException;
                bool unresolved = socket != null && (socket.SocketErrorCode == SocketError.HostNotFound || socket.SocketErrorCode == SocketError.NoData || socket.SocketErrorCode == SocketError.TryAgain);
                return new Outcome { NetworkError = unresolved ? "Cannot resolve destination host" : "Cannot connect to destination host" };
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
            public Dictionary<string, string> Headers;
            public string NetworkError;
        }
    }
}
