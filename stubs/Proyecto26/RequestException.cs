// Stand-in for Proyecto26.RequestException (REST client): why a request was rejected: a network failure (no
// answer) or an HTTP error status, with the status code and the response body.
using System;

namespace Proyecto26
{
    public class RequestException : Exception
    {
        public RequestException(string message, bool isHttpError, bool isNetworkError, long statusCode, string response)
            : base(message)
        {
            IsHttpError = isHttpError;
            IsNetworkError = isNetworkError;
            StatusCode = statusCode;
            Response = response;
        }

        public bool IsHttpError { get; }

        public bool IsNetworkError { get; }

        public long StatusCode { get; }

        /// <summary>The body the server answered with (empty on a network failure).</summary>
        public string Response { get; }
    }
}
