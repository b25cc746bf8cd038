namespace Mitero.Services
{
    /// <summary>
    /// Analytics policy taken from Group Policy.
    /// </summary>
    public interface IGpoService
    {
        /// <summary>
        /// Indicates whether Sharefile PowerTools are allowed to send Analytics/Telemetry events.  
        /// If `null`, no GPO setting has been configured to restrict telemetry collection and
        /// user should be able to opt-in or out of analytics collection.
        /// </summary>
        bool? AllowAnalytics { get; }

    }
}
