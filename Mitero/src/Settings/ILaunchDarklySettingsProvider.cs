using System;

namespace Mitero.Settings
{
    /// <summary>
    /// Settings for the flag client.
    /// </summary>
    public interface ILaunchDarklySettingsProvider
    {
        /// <summary>
        /// LaunchDarkly Client Mobile SDK Key
        /// </summary>
        string MobileSdkKey { get; }

        /// <summary>
        /// How long to wait until LD gives back a response
        /// </summary>
        TimeSpan Timeout { get; }

    }
}
