/*
 * Base for the analytics event builders. CreateEvent starts from a default event holding account
 * and visitor ids read from settings at that moment, a UTC timestamp and a shared browser context.
 * It then sets the name and copies any extra properties as strings, so subclasses only choose
 * names and values.
 */
using System;
using System.Collections.Generic;
using System.Reflection;
using Mitero.Extensions;
using ShareFile.Pendo.Client.Models;

namespace Mitero.Services.Analytics
{
    public abstract class PendoEvents
    {
        private const string Anonymous = "anon";

        /// <summary>
        /// Built once per process from the executing assembly's version and the OS version.
        /// </summary>
        private static readonly string UserAgent =
            $"ShareFile for Outlook/{Assembly.GetExecutingAssembly().GetName().Version} " +
            $"(Microsoft Windows NT {Environment.OSVersion.Version})";

        /// <summary>
        /// A single BrowserContext instance is attached to every event created by any subclass.
        /// </summary>
        private static readonly BrowserContext BrowserContext = new BrowserContext { UserAgent = UserAgent };

        private readonly ISettingsProvider settingsProvider;

        protected PendoEvents(ISettingsProvider settingsProvider)
        {
            this.settingsProvider = settingsProvider;
        }

        protected TrackEvent CreateEvent(string name, Dictionary<object, object> properties = null)
        {
            var trackEvent = CreateDefaultEvent();
            trackEvent.EventName = name;
            if (properties != null)
            {
                foreach (var keyValuePair in properties)
                    trackEvent.Properties?.TryAdd(keyValuePair.Key.ToString(), keyValuePair.Value?.ToString());
            }

            return trackEvent;
        }

        private TrackEvent CreateDefaultEvent()
        {
            var trackEvent = new TrackEvent
            {
                AccountId = settingsProvider.ShareFileSettings?.Account?.Id ?? Anonymous,
                VisitorId = settingsProvider.ShareFileSettings?.User?.Id ?? Anonymous,
                Timestamp = DateTimeOffset.UtcNow,
                Context = BrowserContext
            };
            return trackEvent;
        }
    }
}
