namespace Mitero.Settings.Legacy
{
    /// <summary>
    /// Specifies where an outlook setting is assigned.
    /// </summary>
    public enum OutlookSettingOrigin
    {
        /// <summary>
        /// The account owner has locked settings at the account level.
        /// </summary>
        AccountLocked,

        /// <summary>
        /// The value is acquired from the account.
        /// </summary>
        Account,

        /// <summary>
        /// The value is acquired from the local settings file and has been personalized
        /// from the default.
        /// </summary>
        LocalPersonalized,

        /// <summary>
        /// The value is acquired from the local settings file and has NOT been
        /// personalized from the default.
        /// </summary>
        Local,

        /// <summary>
        /// The value is acquired from the default configuration.
        /// </summary>
        Default
    }
}
