namespace Mitero.Settings.Legacy
{
    /// <summary>
    /// Represents a value stored at the account level and provides a means for
    /// determining if the user assigned this value (in a locked state) at the account level.
    /// </summary>
    /// <typeparam name="T">Data type of account setting.</typeparam>
    public interface IAccountSetting<T>
    {
        /// <summary>
        /// Gets the value of the account setting.
        /// </summary>
        T Value { get; }    

        /// <summary>
        /// Gets whether the value is locked by the account owner.
        /// </summary>
        bool Locked { get; }

        /// <summary>
        /// True if the value is known (note: this does not imply lock status)
        /// </summary>
        bool IsSet { get; }
    }
}
