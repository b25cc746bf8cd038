/*
 * Creates options-dialog track events: a fixed help event, and save events named from a category
 * and a result. Caller properties are copied onto the event as strings by the base class.
 */
using System.Collections.Generic;
using ShareFile.Pendo.Client.Models;

namespace Mitero.Services.Analytics.Events
{
    public class OptionsEvents : PendoEvents, IOptionsEvents
    {
        private const string EventName_Help = "Options/Help";
        private const string EventName_Options = "Options/{0}/{1}";

        public OptionsEvents(ISettingsProvider settingsProvider) : base(settingsProvider) { }

        public TrackEvent Help => CreateEvent(EventName_Help);

        public TrackEvent SaveOptions(OptionsEventCategory option, OptionsEventResult saveOption, Dictionary<object, object> properties)
        {
            // string.Format calls ToString on both values, so values reading A and B give
            // "Options/A/B".
            var name = string.Format(EventName_Options, option, saveOption);
            return CreateEvent(name, properties);
        }
    }
}
