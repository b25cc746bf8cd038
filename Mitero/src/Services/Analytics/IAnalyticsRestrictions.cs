namespace Mitero.Services.Analytics
{
    /// <summary>
    /// Restricts analytics by the user's time zone.
    /// </summary>
    internal interface IAnalyticsRestrictions
    {
        /// <summary>
        /// Do not send analytics if the user's current TimeZone is outside of the U.S.
        /// </summary>
        bool IsRestrictedTimeZone();
    }
}
