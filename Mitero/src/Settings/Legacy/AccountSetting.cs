using System;
using ShareFile.Api.Client.Models;

namespace Mitero.Settings.Legacy
{
	/// <summary>
	/// These classes are used to soften the source of the acct settings synthesized from Outlook
	/// account information.  Specifically, this goes between things like OutlookInformationOptionInt
	/// and some outlook setting.  The basic goal here is to have a "safe" layer between where the
	/// settings came from and the settings "used" but the Outlook plugin (eg: DontCareAPI()).
	/// </summary>
	public class AccountSetting
	{
		/// <summary>
		/// Plain holder. IsSet false means the account sent no option for this setting.
		/// </summary>
		private class AccountSettingImplementation<TStorage> : IAccountSetting<TStorage>
		{
			public TStorage Value { get; set; }
			public bool Locked { get; set; }
			public bool IsSet { get; set; }
		}

		/// <summary>
		/// A null option from the account gives an unset, unlocked setting, so lower layers take
		/// over.
		/// </summary>
		public static IAccountSetting<Int32> New(OutlookInformationOptionInt oiInt)
		{
			if (oiInt == null)
				return Empty<Int32>();

			return new AccountSettingImplementation<Int32>() { Value = oiInt.Value, Locked = oiInt.Locked, IsSet = true};
		}

		public static IAccountSetting<Boolean> New(OutlookInformationOptionBool oiBool)
		{
			if (oiBool == null)
				return Empty<Boolean>();

			return new AccountSettingImplementation<Boolean>() { Value = oiBool.Value, Locked = oiBool.Locked, IsSet = true };
		}

		public static IAccountSetting<String> New(OutlookInformationOptionString oiString)
		{
			if (oiString == null)
				return Empty<String>();

			return new AccountSettingImplementation<String>() { Value = oiString.Value, Locked = oiString.Locked, IsSet = true };
		}

		public static IAccountSetting<T> Empty<T>()
		{
			return new AccountSettingImplementation<T>() { Value = default(T), Locked = false, IsSet = false};
		}
	}
}
