using System;
using System.Net;
using System.Net.Http;
using System.Net.Sockets;

namespace Mitero.Extensions
{
    public static class HttpRequestExceptionExtensions
    {
        /// <summary>
        /// True when the request failed because the server could not be reached at all (name
        /// lookup, connection refused or dropped, proxy unreachable, timeout), as opposed to an
        /// error answer from the server.
        /// </summary>
        public static bool IsNetworkConnectionError(this HttpRequestException exception)
        {
            for (Exception inner = exception?.InnerException; inner != null; inner = inner.InnerException)
            {
                if (inner is SocketException)
                {
                    return true;
                }

                if (inner is WebException webException)
                {
                    switch (webException.Status)
                    {
                        case WebExceptionStatus.NameResolutionFailure:
                        case WebExceptionStatus.ProxyNameResolutionFailure:
                        case WebExceptionStatus.ConnectFailure:
                        case WebExceptionStatus.ConnectionClosed:
                        case WebExceptionStatus.KeepAliveFailure:
                        case WebExceptionStatus.ReceiveFailure:
                        case WebExceptionStatus.SendFailure:
                        case WebExceptionStatus.Timeout:
                            return true;
                    }
                }
            }

            return false;
        }
    }
}
