/*
 * Declares a help event and a factory that builds an options-save event from a category, a result
 * and extra properties.
 */
using System.Collections.Generic;
using ShareFile.Pendo.Client.Models;

namespace Mitero.Services.Analytics.Events
{
    public interface IOptionsEvents
    {
        TrackEvent Help { get; }
        TrackEvent SaveOptions(OptionsEventCategory option, OptionsEventResult saveOption, Dictionary<object, object> properties);
    }
}
