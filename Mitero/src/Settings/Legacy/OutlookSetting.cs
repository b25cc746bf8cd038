/*
 * Resolves a setting from an account source, a local config source and a fallback default, using
 * convertOut to turn the stored type into the exposed type. Value and Origin check the sources in
 * the same order: locked account, personalized local, account, local, then default. When the
 * account is set and non-null, the constructor pushes its value into local storage if the two
 * differ and either the account is locked or the local value is not personalized. A locked account
 * also clears the personalized flag.
 */
using System;

namespace Mitero.Settings.Legacy
{
	/// <summary>
	/// Contains a "copy-exactly" settings mechanism, which follows the logic of pulling account settings,
	/// after personalized settings, followed by account, then local, then defaults.
	/// </summary>
	public class OutlookSetting
	{
		private class OutlookSettingImplementation<TStorage, TValue> : IOutlookSetting<TValue>
		{
			private IAccountSetting<TStorage> acct;
			private ILocalSetting<TStorage> local;
			private Func<TStorage, TValue> convertOut;
			private Func<TValue, TStorage> convertIn;
			private TValue localDefaultValue;

			public TValue Value
			{
				get
				{
					// A locked account overrides everything; otherwise a personalized local value
					// beats the account, so an unlocked account value of 5 with a personalized
					// local value of 10 gives 10.
					if (acct.IsSet && acct.Locked)
						return convertOut(acct.Value);
					if (local.IsSet && local.Personalized)
						return convertOut(local.Value);
					if (acct.IsSet)
						return convertOut(acct.Value);
					if (local.IsSet)
						return convertOut(local.Value);

					return localDefaultValue;
				}
			}

			/// <summary>
			/// Ignores local storage and returns the account value when it is set, else the
			/// fallback default.
			/// </summary>
			public TValue DefaultValue
			{
				get
				{
					if (acct.IsSet)
						return convertOut(acct.Value);

					return localDefaultValue;
				}
			}

			public bool IsDefaultValue
			{
				get
				{
					// A null Value counts as default only when DefaultValue is also null, which
					// avoids calling Equals on a null reference.
					if (this.Value == null)
						return this.DefaultValue == null;
					return this.Value.Equals(this.DefaultValue);
				}
			}

			public bool CanConfigure
			{
				get
				{
					// Only an account setting that is both set and locked blocks configuration.
					return !acct.IsSet || !acct.Locked;
				}
			}

			public OutlookSettingOrigin Origin
			{
				get
				{
					if (acct.IsSet && acct.Locked)
						return OutlookSettingOrigin.AccountLocked;
					if (local.IsSet && local.Personalized)
						return OutlookSettingOrigin.LocalPersonalized;
					if (acct.IsSet)
						return OutlookSettingOrigin.Account;
					if (local.IsSet)
						return OutlookSettingOrigin.Local;
					else
						return OutlookSettingOrigin.Default;
				}
			}

			internal OutlookSettingImplementation(IAccountSetting<TStorage> acct, ILocalSetting<TStorage> local, Func<TStorage, TValue> convertOut, Func<TValue, TStorage> convertIn, TValue localDefaultValue)
			{
				this.acct = acct;
				this.local = local;
				this.convertOut = convertOut;
				this.convertIn = convertIn;
				this.localDefaultValue = localDefaultValue;

				if (acct.IsSet && acct.Value != null && !acct.Value.Equals(local.Value) && (acct.Locked || !local.Personalized))
					local.Value = acct.Value;

				// A locked account always overwrites local storage and clears personalization, so
				// a user override is never kept in place under a lock.
				if (acct.IsSet && acct.Value != null && acct.Locked)
				{
					local.Value = acct.Value;
					local.Personalized = false;
				}
			}
		}

		public static IOutlookSetting<T> New<T>(IAccountSetting<T> acct, ILocalSetting<T> local, T defaultValue = default(T))
		{
			return new OutlookSettingImplementation<T, T>
			(
				acct: acct,
				local: local,
				convertOut: a => a, // identity
				convertIn: a => a, // identity
				localDefaultValue: defaultValue
			);
		}

		/// <summary>
		/// Used where the stored and exposed types differ; defaultValue is already in the exposed
		/// type and is not run through convertOut.
		/// </summary>
		public static IOutlookSetting<TValue> New<TStorage, TValue>(IAccountSetting<TStorage> acct, ILocalSetting<TStorage> local, Func<TStorage, TValue> convertOut, Func<TValue, TStorage> convertIn, TValue defaultValue = default(TValue))
		{
			return new OutlookSettingImplementation<TStorage, TValue>
			(
				acct: acct,
				local: local,
				convertOut: convertOut,
				convertIn: convertIn,
				localDefaultValue: defaultValue
			);
		}
	}
}
