namespace Mitero.Settings
{
    /// <summary>
    /// The stored part of a <see cref="Setting{T}"/>: the user's own value, or null when the user
    /// chose none.
    /// </summary>
    public class SettingData<T> where T : class
    {
        public SettingData()
        {
        }

        public SettingData(T value)
        {
            Value = value;
        }

        public T Value { get; set; }
    }
}
