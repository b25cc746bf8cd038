namespace Mitero.Settings
{
    /// <summary>
    /// Values start at 1, so an unset default of 0 is no defined state; persisted numbers must not
    /// be renumbered.
    /// </summary>
    public enum InstallationState
    {
        /// <summary>
        /// Application is in its default state, user has not configured anything
        /// </summary>
        NeverConfigured = 1,
        /// <summary>
        /// User has completed configuration and manually disabled the plugin
        /// </summary>
        Disabled = 2,
        /// <summary>
        /// Plugin is Enabled.
        /// </summary>
        Normal = 3,
    }
}
