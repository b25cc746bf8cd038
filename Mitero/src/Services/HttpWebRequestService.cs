/*
 * Builds web requests through the network library's factory. A failure is logged at info level and
 * returns null instead of throwing, so callers must check for null.
 */
using Mitero.Enums;
using JalvaRa.Network;
using System;
using System.Net;

namespace Mitero.Services
{
    public class HttpWebRequestService : IHttpWebRequestService
    {
        private const string LogPrefix = "[HttpWebRequestService]";

        private readonly ILoggingService loggingService;

        public HttpWebRequestService(ILoggingService loggingService)
        {
            this.loggingService = loggingService;
        }

        public HttpWebRequest CreateWebRequest(string uri)
        {
            try
            {
                return HttpWebRequestFactory.CreateWebRequest(uri, null, false);
            }
            catch(Exception ex)
            {
                loggingService.Info(ex, $"{LogPrefix} Failed to create webrequest for {uri}");
            }

            return null;
        }
    }
}
