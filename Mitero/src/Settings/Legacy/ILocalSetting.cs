namespace Mitero.Settings.Legacy
{
    /// <summary>
    /// Represents a settings that lives in the local settings
    /// store and is not defined at the account or folder level (e.g.
    /// a user may have a value different than their account or folder default)
    /// </summary>
    /// <typeparam name="T">Data type of setting value</typeparam>
    public interface ILocalSetting<T>
    {
        /// <summary>
        /// Will return the value assigned to the setting
        /// from local settings if the user has personalized
        /// it.  Otherwise, it will return the default value.
        /// </summary>
        T Value { get; set; }

        /// <summary>
        /// Gets or sets whether the value is different than the default.
        /// </summary>
        bool Personalized { get; set; }

        /// <summary>
        /// True when a value has been previously set in local settings
        /// </summary>
        bool IsSet { get; }
    }
}
