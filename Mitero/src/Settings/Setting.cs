using System.Collections.Generic;

namespace Mitero.Settings
{
    /// <summary>
    /// One option that merges a local value, a server value and a fallback. Immutable: Set and Reset
    /// return a new setting, which the caller assigns back and saves through ToSettingData.
    /// A locked server value wins; otherwise the local value; otherwise the server value; otherwise
    /// the fallback.
    /// </summary>
    public class Setting<T> where T : class
    {
        private readonly T localValue;
        private readonly RemoteSetting<T> remote;
        private readonly T fallbackValue;

        public Setting(SettingData<T> data, RemoteSetting<T> remote, T fallbackValue)
        {
            this.localValue = data?.Value;
            this.remote = remote ?? new RemoteSetting<T>();
            this.fallbackValue = fallbackValue;
        }

        public T Value => IsLocked ? remote.Value : localValue ?? DefaultValue;

        /// <summary>
        /// What the option is without a local value: the server value when there is one, else the
        /// fallback.
        /// </summary>
        public T DefaultValue => remote.Value ?? fallbackValue;

        /// <summary>
        /// False only when the server locked the option with a value.
        /// </summary>
        public bool CanConfigure => !IsLocked;

        /// <summary>
        /// A local value is stored, whether or not it is in effect.
        /// </summary>
        public bool IsSet => localValue != null;

        /// <summary>
        /// The value in effect is the user's own and differs from the default. The adjustments made
        /// on load store the value they computed, so a stored value equal to the default does not
        /// count.
        /// </summary>
        public bool IsLocal => IsSet && CanConfigure && !EqualityComparer<T>.Default.Equals(localValue, DefaultValue);

        private bool IsLocked => remote.Locked && remote.Value != null;

        public Setting<T> Set(T value)
        {
            return new Setting<T>(new SettingData<T>(value), remote, fallbackValue);
        }

        /// <summary>
        /// Sets the local value and replaces the server value (keeping its lock) and the fallback, so
        /// <see cref="DefaultValue"/> becomes <paramref name="defaultValue"/>.
        /// </summary>
        public Setting<T> Set(T value, T defaultValue, T fallbackValue)
        {
            return new Setting<T>(new SettingData<T>(value), new RemoteSetting<T>(remote.Locked, defaultValue), fallbackValue);
        }

        /// <summary>
        /// Drops the local value, so the setting shows its default again.
        /// </summary>
        public Setting<T> Reset()
        {
            return new Setting<T>(null, remote, fallbackValue);
        }

        public SettingData<T> ToSettingData()
        {
            return new SettingData<T>(localValue);
        }
    }
}
