// Stands in for the cloud API client (ShareFile.Api.Client): the errors it raises.
using System;
using System.Collections.Generic;
using System.Net;
using ShareFile.Api.Client.Models;

namespace ShareFile.Api.Client.Exceptions
{
    /// <summary>The service refused a request; Code is the HTTP status, ExceptionReason says why.</summary>
    public class ODataException : Exception
    {
        public ODataException(HttpStatusCode code, ExceptionReason reason, string message) : base(message)
        {
            Code = code;
            ExceptionReason = reason;
        }

        public HttpStatusCode Code { get; }
        public SafeEnum<ExceptionReason> ExceptionReason { get; }
    }

    /// <summary>The request was not signed in (no token, or one the service did not issue or no longer accepts).</summary>
    public class WebAuthenticationException : Exception
    {
        public WebAuthenticationException(string message, Uri requestUri) : base(message)
        {
            RequestUri = requestUri;
        }

        public Uri RequestUri { get; }
    }

    public class AsyncOperationScheduledException : Exception
    {
        public AsyncOperationScheduledException(ODataFeed<AsyncOperation> operations) : base("The operation was scheduled.")
        {
            ScheduledOperations = operations;
        }

        public ODataFeed<AsyncOperation> ScheduledOperations { get; }
    }

    public class UploadException : Exception
    {
        public UploadException(string message, HttpStatusCode statusCode, Exception inner = null) : base(message, inner)
        {
            StatusCode = statusCode;
        }

        public HttpStatusCode StatusCode { get; }
    }
}
