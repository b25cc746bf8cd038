namespace Mitero.Settings.Legacy
{
    /// <summary>
    /// A setting that combines the settings across both account, folder, and local.
    /// </summary>
    /// <typeparam name="T">Data type of setting value</typeparam>
    public interface IOutlookSetting<T>
    {
        /// <summary>
        /// Gets the value.
        /// </summary>
        T Value { get; }

        /// <summary>
        /// Gets whether user has permissions to configure setting.
        /// </summary>
        bool CanConfigure { get; }

        /// <summary>
        /// Gets where the value is assigned from (account, local, configuration)
        /// </summary>
        OutlookSettingOrigin Origin { get; }

        /// <summary>
        /// gets whether the value is the default.
        /// </summary>
        bool IsDefaultValue { get; }

        /// <summary>
        /// Gets the default value.
        /// </summary>
        T DefaultValue { get; }
    }
}
