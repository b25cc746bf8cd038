/*
 * Declares an analytics client contract covering setup with app and client identity, custom
 * dimensions, session start and stop, and event logging.
 */
using System;

namespace Mitero.Services.Analytics
{
    public interface IGoogleAnalyticsService
    {

        void Initialize(string appName, string appVersion, string appID, Guid clientID, string language, string osVersion);
        void SetCustomDimension(CustomDimension dimension, String value);
        void RemoveCustomDimension(CustomDimension dimension);
        void ClearCustomDimensions();
        void StartSession();
        void StopSession();
        /// <summary>
        /// Category and action are plain strings, so any text is accepted; label and value may be
        /// left out.
        /// </summary>
        void LogEvent(string eventCategory, string eventAction, string eventLabel = null, uint? eventValue = null);
    }
}
