/*
 * Creates log-in and log-out track events through the base CreateEvent. Log-in adds the caller's
 * login type under "LoginType", while log-out carries only the default fields.
 */
using Mitero.Extensions;
using ShareFile.Pendo.Client.Models;

namespace Mitero.Services.Analytics.Events
{
    public class LoginEvents : PendoEvents, ILoginEvents
    {
        private const string EventName_LogIn = "LogIn";
        private const string EventName_LogOut = "LogOut";

        public LoginEvents(ISettingsProvider settingsProvider) : base(settingsProvider) { }

        public TrackEvent LogIn(string loginType)
        {
            var trackEvent = CreateEvent(EventName_LogIn);
            trackEvent.Properties.TryAdd("LoginType", loginType);
            return trackEvent;
        }

        public TrackEvent LogOut => CreateEvent(EventName_LogOut);
    }
}
