using System;
using Mitero.Extensions;
using ShareFile.Tidbits;

namespace Mitero.Settings.Legacy
{
	/// <summary>
	/// Factories for settings backed by one ConfigFile key, each with a "&lt;key&gt;_personalized"
	/// 0/1 flag.
	/// </summary>
	public class LocalSetting
	{
		/// <summary>
		/// A local setting that only varies an Int32.
		/// </summary>
		/// <param name="configKey">Configuration key.</param>
		public static ILocalSetting<Int32> NewInt(ConfigFile config, string configKey)
		{
			return NewCustom
			(
				config: config,
				getLocal: cf => cf.GetInt32(configKey),
				putLocal: (cf, value) => cf.SetInt32(configKey, value),
				isSet: cf => cf.Contains(configKey),
				personalizationKey: PersonalizedConfigKey(configKey)
			);
		}

		/// <summary>
		/// A local setting that only varies an boolean (but converts via an Int32).
		/// </summary>
		/// <param name="configKey">Configuration key.</param>
		public static ILocalSetting<Boolean> NewBool(ConfigFile config, string configKey)
		{
			return NewCustom
			(
				config: config,
				getLocal: cf => cf.GetInt32(configKey) == 1,
				putLocal: (cf, value) => cf.SetInt32(configKey, value ? 1 : 0),
				isSet: cf => cf.Contains(configKey),
				personalizationKey: PersonalizedConfigKey(configKey)
			);
		}

		/// <summary>
		/// A local setting that only varies an string.
		/// </summary>
		/// <param name="configKey">Configuration key.</param>
		public static ILocalSetting<string> NewString(ConfigFile config, string configKey)
		{
			return NewCustom
			(
				config: config,
				getLocal: cf => cf[configKey],
				putLocal: (cf, value) => cf[configKey] = value,
				isSet: cf => cf.Contains(configKey),
				personalizationKey: PersonalizedConfigKey(configKey)
			);
		}

		/// <summary>
		/// A custom local setting, with the mechanisms for the getting and setting being provided
		/// as delegates.
		/// </summary>
		/// <returns>The new custom setting</returns>
		/// <param name="config">The config file.</param>
		/// <param name="getLocal">The mechanism for getting the local setting.</param>
		/// <param name="putLocal">The mechanism for putting the local setting.</param>
		/// <param name="isSet">The mechanism for determining if the setting is set.</param>
		/// <param name="personalizationKey">Personalization key.</param>
		/// <typeparam name="T">The type of the local setting.</typeparam>
		public static ILocalSetting<T> NewCustom<T>(ConfigFile config, Func<ConfigFile, T> getLocal, Action<ConfigFile, T> putLocal, Func<ConfigFile, bool> isSet, string personalizationKey)
		{
			return new LocalSettingImplementation<T>(
				config: config,
				getLocal: getLocal,
				putLocal: putLocal,
				isSet: isSet,
				personalizationKey: personalizationKey
			);
		}

		/// <summary>
		/// Creates an empty, always-unset, never-default local setting of the specified type.
		/// </summary>
		public static ILocalSetting<T> Empty<T>()
		{
			return NewCustom<T>
			(
				config: null,
				getLocal: cf => default(T),
				putLocal: (cf, value) => { },
				isSet: cf => false,
				personalizationKey: String.Empty
			);
		}

		static string PersonalizedConfigKey(string configKey)
			{ return configKey + "_personalized"; }

		/// <summary>
		/// Wraps the config delegates. Value returns default(TStorage) while unset, so getLocal
		/// never runs on a missing key.
		/// </summary>
		private class LocalSettingImplementation<TStorage> : ILocalSetting<TStorage>
		{
			private Func<ConfigFile, TStorage> getLocal;
			private Action<ConfigFile, TStorage> putLocal;
			private Func<ConfigFile, bool> isSet;
			private string personalizationKey;
			private ConfigFile config;

			public TStorage Value
			{
				get
				{
					if (!IsSet)
						return default(TStorage);

					return getLocal(config);
				}
				set
				{
					putLocal(config, value);
				}
			}

			public bool Personalized
			{
				get
				{
					// A personalization flag with no value behind it is ignored, so it can't
					// change precedence.
					if (!IsSet || String.IsNullOrEmpty(personalizationKey))
						return false;
					
					return (this.config.GetInt32(personalizationKey) == 1);
				}
				// The setter writes even when the value is unset, and does nothing when there is
				// no key.
				set
				{
					if (!String.IsNullOrEmpty(personalizationKey))
						this.config.SetInt32(personalizationKey, value ? 1 : 0);
				}
			}

			public bool IsSet { get { return isSet(config); } }

			internal LocalSettingImplementation(ConfigFile config, Func<ConfigFile, TStorage> getLocal, Action<ConfigFile, TStorage> putLocal, Func<ConfigFile, Boolean> isSet, string personalizationKey)
			{
				this.config = config;
				this.getLocal = getLocal;
				this.putLocal = putLocal;
				this.isSet = isSet;
				this.personalizationKey = personalizationKey;
			}
		}
	}
}
