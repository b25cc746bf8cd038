/*
 * Sends analytics events to the Google Analytics collection endpoint as URL-encoded POST bodies.
 * Initialize stores the app and client identity that every event carries. Custom dimensions set
 * beforehand go out with each event, while a pending session start or stop rides on the next event
 * only. LogEvent builds the parameters on the caller's thread and sends them from a thread-pool
 * work item, so the caller never waits and failures are only logged.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Text;
using System.Threading;
using System.Web;

using ShareFile.Api.Client.Models;

namespace Mitero.Services.Analytics
{
    public class GoogleAnalyticsService : IGoogleAnalyticsService
    {
        private const string LogPrefix = "[GoogleAnalyticsService]";
        private const string AnalyticsEndpoint = "https://ssl.google-analytics.com/collect";
        private const string UserAgentStringFormat = "Mozilla/5.0 (compatible; MSIE 10.0; Windows NT {0}; Trident/6.0)";

        private Guid clientID;
        private string appName;
        private string appID;
        private string appVersion;
        private string appLanguage;
        private string userAgent;

        private readonly ILoggingService loggingService;

        /// <summary>
        /// Reading this property resets the pending value to None, so StartSession or StopSession
        /// affects only the next LogEvent. StartSession followed by StopSession before any event
        /// leaves only Stop.
        /// </summary>
        private SessionControl CurrentSessionControl
        {
            get
            {
                var control = currentSessionControl;
                currentSessionControl = SessionControl.None;
                return control;
            }
        }

        private SessionControl currentSessionControl = SessionControl.None;
        /// <summary>
        /// Keyed by dimension, so setting one twice keeps only the latest value.
        /// </summary>
        private readonly Dictionary<CustomDimension, string> ActiveCustomDimensions = new Dictionary<CustomDimension, string>();

        public GoogleAnalyticsService(ILoggingService loggingService)
        {
            this.loggingService = loggingService;
        }

        public void Initialize(string appName, string appVersion, string appID, Guid clientID, string language, string osVersion)
        {
            this.appID = appID;
            this.appVersion = appVersion;
            this.appName = appName;
            this.clientID = clientID;
            appLanguage = language;
            // Until Initialize runs, the tid, an, av and ul fields go out empty.
            userAgent = string.Format(UserAgentStringFormat, osVersion);
        }

        public void SetCustomDimension(CustomDimension dimension, string value)
        {
            // Null or empty values are ignored rather than clearing the dimension;
            // RemoveCustomDimension is how one is dropped.
            if (string.IsNullOrEmpty(value))
            {
                return;
            }

            ActiveCustomDimensions[dimension] = value;
        }

        public void RemoveCustomDimension(CustomDimension dimension)
        {
            if (ActiveCustomDimensions.ContainsKey(dimension))
            {
                ActiveCustomDimensions.Remove(dimension);
            }
        }

        public void ClearCustomDimensions() => ActiveCustomDimensions.Clear();

        public void StartSession() => currentSessionControl = SessionControl.Start;

        public void StopSession() => currentSessionControl = SessionControl.Stop;

        public void LogEvent(string eventCategory, string eventAction, string eventLabel = null, uint? eventValue = null)
        {
            // Fixed fields of every hit, including hit type event and aip set to 1, which asks the
            // service to anonymize the sender IP.
            var args = new Dictionary<string, string>()
            {
                {"v", "1"},
                {"tid", appID},
                {"cid", clientID.ToString()},
                {"t", "event"},
                {"aip", "1"},
                {"ec", eventCategory},
                {"ea", eventAction},
                {"an", appName},
                {"av", appVersion},
                {"ul", appLanguage }
            };

            // An empty label or a missing value adds no el or ev key at all; a value of 5 sends
            // ev=5.
            if (!string.IsNullOrEmpty(eventLabel))
            {
                args.Add("el", eventLabel);
            }

            var value = eventValue;
            if (value.HasValue)
            {
                args.Add("ev", value.Value.ToString());
            }

            // After StartSession the next event carries sc=start, and the one after it carries no
            // sc.
            var sessionControl = CurrentSessionControl;
            if (sessionControl != SessionControl.None)
            {
                args.Add("sc", sessionControl == SessionControl.Start ? "start" : "stop");
            }

            foreach (var kvp in ActiveCustomDimensions)
            {
                // Subdomain (4) becomes cd4. These names never collide with the fixed keys, so Add
                // cannot throw here.
                args.Add($"cd{(int)kvp.Key}", kvp.Value);
            }

            // Errors in the background send are caught and logged inside Call and never reach the
            // caller.
            ThreadPool.QueueUserWorkItem(ignore => {
                Call(AnalyticsEndpoint, args);
            });
        }

        //---------------
        // General Purpose Method process the call
        //-----
        private void Call(string endpoint, IDictionary<string, string> args)
        {
            try
            {
                var httpWebRequestService = ServiceLocator.Current.GetInstance<IHttpWebRequestService>();
                var req = httpWebRequestService.CreateWebRequest(endpoint);
                if (req == null)
                {
                    loggingService.Error($"{LogPrefix} Unable to create http request for analytics URL");
                    return;
                }

                req.UserAgent = userAgent;
                AddPostData(req, args);

                //Response...
                using (var response = (HttpWebResponse)req.GetResponse())
                {
                    using (var reader = new StreamReader(response.GetResponseStream()))
                    {
                        // The body is read and discarded; disposing the reader and response frees
                        // the connection.
                        reader.ReadToEnd();
                    }
                }
            }
            catch (Exception e)
            {
                loggingService.Error(e, $"{LogPrefix} Unable to make call to analytics service.");
            }
        }

        //
        // Convert a IDictionary into a x-www-urlencoded format
        //
        private static byte[] BuildPostData(IDictionary<string, string> values)
        {
            if (values == null || values.Count == 0)
            {
                return new byte[0];
            }

            var postDataStr = new StringBuilder();
            foreach (var kvp in values)
            {
                // Only values are URL-encoded; keys are written as they are. For v=1 and t=event
                // the loop builds v=1&t=event&, and the next step trims the trailing ampersand.
                postDataStr.AppendFormat("{0}={1}", kvp.Key, HttpUtility.UrlEncode(kvp.Value));
                postDataStr.Append("&");
            }

            postDataStr.Remove(postDataStr.Length - 1, 1);

            return Encoding.UTF8.GetBytes(postDataStr.ToString());
        }

        //
        // Add x-www-urlencoded POST data to the HTTP Request
        //
        private static void AddPostData(WebRequest req, IDictionary<string, string> parameters)
        {
            var postData = BuildPostData(parameters);

            // Method and ContentLength must be set before GetRequestStream. A body cannot be
            // written on the default GET method.
            req.Method = "POST";
            req.ContentType = "application/x-www-form-urlencoded";
            req.ContentLength = postData.Length;
            using (var stream = req.GetRequestStream())
            {
                stream.Write(postData, 0, postData.Length);
            }
        }

        private enum SessionControl
        {
            None,
            Start,
            Stop
        }
    }
}
