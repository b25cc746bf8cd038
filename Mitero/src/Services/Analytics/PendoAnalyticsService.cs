using System;
using System.Collections.Generic;
using System.Threading;
using Obrotro.ContentCollaboration.Libraries.FluentFlags;
using Mitero.Extensions;
using ShareFile.Client.Pendo;
using ShareFile.Pendo.Client.Models;

namespace Mitero.Services.Analytics;

internal class PendoAnalyticsService : IAnalyticsService
{
    public const string TrackEventSecretKey = "YOUR_PENDO_TRACK_EVENT_SECRET_KEY";
    private static readonly string LogTag = nameof(PendoAnalyticsService);
    private readonly IPendoClient pendoClient;
    private readonly IRegistryService registryService;
    private readonly IVersionService versionService;
    private readonly ISettingsProvider settingsProvider;
    private readonly ILoggingService loggingService;
    private readonly IAnalyticsEvents events;
    private readonly FeatureFlag<int> sampleRateFeatureFlag;
    
    enum SystemEventProperties
    {
        AppVersion,
        OfficeVersion,
        OSVersion,
        DotNetVersion,
        InstallContext,
        Language
    }
    
    /// <summary>
    /// Filled once in the constructor and attached to every sent event.
    /// </summary>
    private readonly Dictionary<SystemEventProperties, string> systemProperties = new();
    /// <summary>
    /// Kept across events until removed or cleared.
    /// </summary>
    private readonly Dictionary<EventProperty, string> additionalProperties = new();
    
    public PendoAnalyticsService(IPendoClient pendoClient,
        IRegistryService registryService,
        IVersionService versionService,
        ILoggingService loggingService,
        ISettingsProvider settingsProvider,
        IAnalyticsEvents events,
        IReadOnlyFlagRegistry<string> flagRegistry)
    {
        this.pendoClient = pendoClient;
        this.loggingService = loggingService;
        this.registryService = registryService;
        this.versionService = versionService;
        this.settingsProvider = settingsProvider;
        this.events = events;
        PopulateSystemProperties();
        sampleRateFeatureFlag = flagRegistry.Get<FeatureFlag<int>>("pendo-sampling-percentage");
    }
    
    public IAnalyticsEvents Events => events;

    public void ClearProperties() => additionalProperties.Clear();
    
    public void LogEvent(TrackEvent @event)
    {
        try
        {
            // Sampling runs before the null check, so a sampled-out null event is dropped without
            // being logged.
            if (IsSampledOut()) return;
            
            if (@event is null) throw new ArgumentNullException(nameof(@event));
            
            // TryAdd never overwrites keys already on the event. System properties go first, so
            // they win over same-named additional ones. With null Properties, nothing is added.
            foreach (var kvp in systemProperties)
            {
                @event.Properties?.TryAdd(kvp.Key.ToString(), kvp.Value);
            }

            foreach (var kvp in additionalProperties)
            {
                @event.Properties?.TryAdd(kvp.Key.ToString(), kvp.Value);
            }

            // Not awaited, so this method returns before the send finishes.
            pendoClient.SendEvent(@event).Forget();
        }
        catch (ArgumentNullException ex)
        {
            loggingService.Error(ex, $"{LogTag} Attempted to send null event");
        }
        catch (Exception ex)
        {
            // Other failures are logged only at debug level and never reach the caller.
            loggingService.Debug(ex, $"{LogTag} Sending event failed");
        }
    }

    public void RemoveProperty(EventProperty property) => additionalProperties.Remove(property);

    public void SetProperty(EventProperty property, string value)
    {
        // Null or empty values are ignored, and any earlier value for the property is left in
        // place.
        if (!string.IsNullOrEmpty(value)) additionalProperties[property] = value;
    }

    private void PopulateSystemProperties()
    {
        systemProperties.Add(SystemEventProperties.AppVersion, Globals.Version.ToString());
        systemProperties.Add(SystemEventProperties.OfficeVersion, versionService.RawOutlookVersion);
        systemProperties.Add(SystemEventProperties.OSVersion, registryService.OsVersion);
        systemProperties.Add(SystemEventProperties.DotNetVersion, versionService.DotNetVersion.ToString());
        systemProperties.Add(SystemEventProperties.InstallContext, registryService.InstallContext.ToString());
        systemProperties.Add(SystemEventProperties.Language, Thread.CurrentThread.CurrentUICulture.Name);
    }
    
    /// <summary>
    /// This is a deterministic algorithm to assign a user to histogram bucket from 0 - 10000.
    /// If the user's bucket falls within the valid percentage for continued measurements,
    /// then this method will return false, indicating that the user is not sampled out.
    /// We want to prevent a single bad actor from filling our data universe so that we can get 
    /// some level of Statistical Significance even in bad surges.
    /// </summary>
    private bool IsSampledOut()
    {
        // The flag is evaluated on every event, so rate changes apply without a restart.
        var sampleRate = sampleRateFeatureFlag.Execute();

        // A rate of zero or below drops every event. With no analytics ID, or a rate of 100 or
        // more, every event is sent.
        if (sampleRate <= 0) { return true; }

        if (settingsProvider.PluginSettings?.AnalyticsID is null || sampleRate >= 100) { return false; }

        // An event is kept when the bucket is below the rate times 100. At a rate of 25, bucket 17 is kept
        // and bucket 3000 is dropped.
        return Math.Abs(settingsProvider.PluginSettings.AnalyticsID.GetHashCode()) % 10_000 >= sampleRate * 100;
    }
}
