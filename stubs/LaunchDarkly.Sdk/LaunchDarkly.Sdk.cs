// Stand-in for the LaunchDarkly client SDK (LaunchDarkly.Sdk, LaunchDarkly.Sdk.Client), a feature-flag
// service that no registry here serves. It answers each flag's default unless a value was set for that
// flag with SetValue, and records every Track call in TrackedEvents. Only the members the code calls.
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;

namespace LaunchDarkly.Sdk
{
    public struct LdValue
    {
        private LdValue(object value) { Value = value; }

        public object Value { get; }

        public static LdValue Of(double value) => new LdValue(value);

        public static LdValue Of(string value) => new LdValue(value);

        public static LdValue Of(bool value) => new LdValue(value);

        public override string ToString() => Value?.ToString();
    }

    public class User
    {
        internal User(string key) { Key = key; }

        public string Key { get; }
        public string Email { get; internal set; }
        public string IPAddress { get; internal set; }
        public bool Anonymous { get; internal set; }
        public IDictionary<string, string> Custom { get; } = new Dictionary<string, string>();
        public ISet<string> PrivateAttributes { get; } = new HashSet<string>();

        public static IUserBuilder Builder(string key) => new UserBuilder(key);
    }

    public interface IUserBuilder
    {
        IUserBuilderCanMakeAttributePrivate Email(string email);
        IUserBuilderCanMakeAttributePrivate IPAddress(string ipAddress);
        IUserBuilder Anonymous(bool anonymous);
        IUserBuilderCanMakeAttributePrivate Custom(string name, string value);
        User Build();
    }

    public interface IUserBuilderCanMakeAttributePrivate : IUserBuilder
    {
        IUserBuilder AsPrivateAttribute();
    }

    internal class UserBuilder : IUserBuilderCanMakeAttributePrivate
    {
        private readonly User _user;
        private string _lastAttribute;

        public UserBuilder(string key) { _user = new User(key); }

        public IUserBuilderCanMakeAttributePrivate Email(string email) { _user.Email = email; _lastAttribute = "email"; return this; }
        public IUserBuilderCanMakeAttributePrivate IPAddress(string ipAddress) { _user.IPAddress = ipAddress; _lastAttribute = "ip"; return this; }
        public IUserBuilder Anonymous(bool anonymous) { _user.Anonymous = anonymous; return this; }
        public IUserBuilderCanMakeAttributePrivate Custom(string name, string value) { _user.Custom[name] = value; _lastAttribute = name; return this; }
        public IUserBuilder AsPrivateAttribute() { _user.PrivateAttributes.Add(_lastAttribute); return this; }
        public User Build() => _user;
    }
}

namespace LaunchDarkly.Sdk.Client.Interfaces
{
    public interface ILdClient
    {
        string StringVariation(string key, string defaultValue);
        bool BoolVariation(string key, bool defaultValue = false);
        int IntVariation(string key, int defaultValue = 0);
        float FloatVariation(string key, float defaultValue = 0);
        void Track(string eventName, LdValue data);
    }
}

namespace LaunchDarkly.Sdk.Client
{
    using LaunchDarkly.Sdk.Client.Interfaces;

    public class LdClient : ILdClient
    {
        private readonly ConcurrentDictionary<string, object> _values = new ConcurrentDictionary<string, object>();

        public LdClient(string mobileKey, User user)
        {
            MobileKey = mobileKey;
            User = user;
        }

        public string MobileKey { get; }
        public User User { get; private set; }
        public List<KeyValuePair<string, LdValue>> TrackedEvents { get; } = new List<KeyValuePair<string, LdValue>>();

        /// <summary>
        /// Unlike the LaunchDarkly SDK, no connection is made and maxWaitTime is ignored: the
        /// client returns at once and answers flags only from SetValue.
        /// </summary>
        public static LdClient Init(string mobileKey, User user, TimeSpan maxWaitTime) => new LdClient(mobileKey, user);

        /// <summary>Sets the value the service answers for a flag.</summary>
        public void SetValue(string key, object value) => _values[key] = value;

        /// <summary>
        /// Always succeeds at once in this stub and ignores maxWaitTime; the LaunchDarkly SDK can
        /// return false when the new user's flags are not fetched in time.
        /// </summary>
        public bool Identify(User user, TimeSpan maxWaitTime) { User = user; return true; }

        public string StringVariation(string key, string defaultValue) => Get(key, defaultValue);
        public bool BoolVariation(string key, bool defaultValue = false) => Get(key, defaultValue);
        public int IntVariation(string key, int defaultValue = 0) => Get(key, defaultValue);
        public float FloatVariation(string key, float defaultValue = 0) => Get(key, defaultValue);

        public void Track(string eventName, LdValue data)
        {
            lock (TrackedEvents) TrackedEvents.Add(new KeyValuePair<string, LdValue>(eventName, data));
        }

        /// <summary>
        /// A stored value is converted with Convert.ChangeType, so a value of the wrong type throws
        /// here, where the LaunchDarkly SDK returns the default.
        /// </summary>
        private T Get<T>(string key, T defaultValue) =>
            _values.TryGetValue(key, out var value) ? (T)Convert.ChangeType(value, typeof(T)) : defaultValue;
    }
}
