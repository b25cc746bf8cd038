/*
 * Implements the analytics interface with empty methods, so callers can log events, set dimensions
 * and mark sessions while nothing is stored or sent over the network.
 */
using System;

namespace Mitero.Services.Analytics
{
    public class GoogleAnalyticsServiceStub : IGoogleAnalyticsService
    {
        public void ClearCustomDimensions() { }

        public void Initialize(string appName, string appVersion, string appID, Guid clientID, string language, string osVersion) { }

        public void LogEvent(string eventCategory, string eventAction, string eventLabel = null, uint? eventValue = null) { }

        public void RemoveCustomDimension(CustomDimension dimension) { }

        public void SetCustomDimension(CustomDimension dimension, string value) { }

        public void StartSession() { }

        public void StopSession() { }
    }
}
