/*
 * Turns the account information and the local config file into one resolved setting per option.
 * Each setting is built with OutlookSetting.New from three parts: an AccountSetting, which is
 * unset when the account field is null, a LocalSetting bound to config keys, and a fallback
 * default. Some options need converters: info levels are stored as enum strings but kept in the
 * file as two 0/1 flags, download limits map 0 to "unlimited", expirations go through a name
 * lookup, and the convert-above size is normalized to megabytes. Building each setting can write
 * account values into the config file.
 */
using System;
using System.Linq;
using ShareFile.Api.Client.Models;
using ShareFile.Tidbits;
using Mitero.Extensions;
using Mitero.Localization;

namespace Mitero.Settings.Legacy
{
	/// <summary>
	/// This is the settings provider, that provides settings from the account download and config file.
	/// This is all the information we have to provide default settings at the moment, but we should try to
	/// consolidate this at some point.
	/// </summary>
	public class LegacyOutlookSettings
	{
		/// <summary>
		/// The default convert above size in MB.
		/// </summary>
		public const int DEFAULT_CONVERT_ABOVE_MBS = 5;

		/// <summary>
		/// Ordered from least to most restrictive; in the config file each level is a pair of 0/1
		/// flags, and the login flag is checked first, so both flags set read as LoginRequired.
		/// </summary>
		public enum InfoLevel
		{
			Anonymous,
			NameAndEmail,
			LoginRequired,
		}

		/// <summary>
		/// Assigned only in the constructor; each one resolves its value on every read from the
		/// account setting, the local config and the default.
		/// </summary>
		public IOutlookSetting<InfoLevel> InfoForDownload { get; private set; }
		public IOutlookSetting<InfoLevel> InfoForUpload { get; private set; }
		public IOutlookSetting<InfoLevel> InfoForEncryptedEmail { get; private set; }
		public IOutlookSetting<bool> NotifyOnDownload { get; private set; }
		public IOutlookSetting<bool> NotifyOnUpload { get; private set; }
		public IOutlookSetting<bool> NotifyOnEncryptedEmailRead { get; private set; }
		public IOutlookSetting<int> MaxDownloads { get; private set; }
		public IOutlookSetting<int> MaxDownloadsEE { get; private set; }
		public IOutlookSetting<Expiration> LinkExpiration { get; private set; }
		public IOutlookSetting<Expiration> LinkExpirationEE { get; private set; }
		public IOutlookSetting<string> RequestMask { get; private set; }
		public IOutlookSetting<string> SendMask { get; private set; }
		public IOutlookSetting<bool> UseBanner { get; private set; }
		public IOutlookSetting<string> BannerHTML { get; private set; }
		public IOutlookSetting<bool> AutoConvert { get; private set; }
		public IOutlookSetting<int> ConvertAboveMBs { get; private set; }
		public IOutlookSetting<bool> AttachLinkToFiles { get; private set; }

		/// <summary>
		/// outlookInfo is dereferenced for every option, so it must not be null; config is handed
		/// to every local setting and can be written to while these settings are built.
		/// </summary>
		public LegacyOutlookSettings(OutlookInformation outlookInfo, ConfigFile config)
		{
			// Local storage holds the level as its enum string, so getLocal turns the flag pair
			// into a string and convertOut parses it back; with no account value and no flags the
			// result is NameAndEmail.
			InfoForDownload = OutlookSetting.New(
				acct: AccountSetting.New(outlookInfo.DownloadInfoLevel),
				local: LocalSetting.NewCustom(
					config: config,
					getLocal: cfg => cfg.GetDownloadInfoLevel().ToEnumString(), // get
					putLocal: (cfg, infoLevel) =>
					{
						// Both flags start false, so Anonymous, or any level not matched below,
						// clears both: Anonymous writes def_sendLogin=0 and def_sendInfo=0.
						var defSendLogin = false;
						var defSendInfo = false;
						switch (infoLevel.ParseEnum<InfoLevel>())
						{
							case InfoLevel.NameAndEmail:
								defSendInfo = true;
								break;
							case InfoLevel.LoginRequired:
								defSendLogin = true;
								break;
						}
						// Both keys are written every time so an earlier level cannot leave a
						// stale flag behind; writing them also makes isSet true, even for
						// Anonymous.
						cfg.SetInt32("def_sendLogin", defSendLogin ? 1 : 0);
						cfg.SetInt32("def_sendInfo", defSendInfo ? 1 : 0);
					}, // put
					isSet: cfg => cfg.Contains("def_sendLogin") || cfg.Contains("def_sendInfo"), // isSet
					personalizationKey: "downloadinfolevel_personalized"),
				convertOut: s => s.ParseEnum<InfoLevel>(),
				convertIn: info => info.ToEnumString(),
				defaultValue: InfoLevel.NameAndEmail);

			// Same flag-pair scheme as InfoForDownload, using the def_request keys.
			InfoForUpload = OutlookSetting.New(
				acct: AccountSetting.New(outlookInfo.UploadInfoLevel),
				local: LocalSetting.NewCustom(
					config: config,
					getLocal: cfg => cfg.GetRequestInfoLevel().ToEnumString(), // get
					putLocal: (cfg, infoLevel) =>
					{
						var defRequestLogin = false;
						var defRequestInfo = false;
						switch (infoLevel.ParseEnum<InfoLevel>())
						{
							case InfoLevel.NameAndEmail:
								defRequestInfo = true;
								break;
							case InfoLevel.LoginRequired:
								defRequestLogin = true;
								break;
						}
						cfg.SetInt32("def_requestLogin", defRequestLogin ? 1 : 0);
						cfg.SetInt32("def_requestInfo", defRequestInfo ? 1 : 0);
					}, // put
					isSet: cfg => cfg.Contains("def_requestLogin") || cfg.Contains("def_requestInfo"), // isSet
					personalizationKey: "uploadinfolevel_personalized"),
				convertOut: s => s.ParseEnum<InfoLevel>(),
				convertIn: info => info.ToEnumString(),
				defaultValue: InfoLevel.NameAndEmail);

			// Same flag-pair scheme with the def_ee keys, but the fallback is LoginRequired rather
			// than NameAndEmail.
			InfoForEncryptedEmail = OutlookSetting.New(
				acct: AccountSetting.New(outlookInfo.EncryptedEmailRecipientVerification),
				local: LocalSetting.NewCustom(
					config: config,
					getLocal: cfg => cfg.GetEncryptedEmailInfoLevel().ToEnumString(), // get
					putLocal: (cfg, infoLevel) =>
					{
						var defEELogin = false;
						var defEEInfo = false;
						switch (infoLevel.ParseEnum<InfoLevel>())
						{
							case InfoLevel.NameAndEmail:
								defEEInfo = true;
								break;
							case InfoLevel.LoginRequired:
								defEELogin = true;
								break;
						}
						cfg.SetInt32("def_eeLogin", defEELogin ? 1 : 0);
						cfg.SetInt32("def_eeInfo", defEEInfo ? 1 : 0);
					}, // put
					isSet: cfg => cfg.Contains("def_eeLogin") || cfg.Contains("def_eeInfo"), // isSet
					personalizationKey: "eeinfolevel_personalized"),
				convertOut: s => s.ParseEnum<InfoLevel>(),
				convertIn: info => info.ToEnumString(),
				defaultValue: InfoLevel.LoginRequired);

			// Stored as 1 or 0 under def_sendNotify, with personalization tracked under
			// def_sendNotify_personalized.
			NotifyOnDownload = OutlookSetting.New(
				acct: AccountSetting.New(outlookInfo.NotifyOnDownload),
				local: LocalSetting.NewBool(config, "def_sendNotify"),
				defaultValue: true);

			NotifyOnUpload = OutlookSetting.New(
				acct: AccountSetting.New(outlookInfo.NotifyOnUpload),
				local: LocalSetting.NewBool(config, "def_requestNotify"),
				defaultValue: true);

			NotifyOnEncryptedEmailRead = OutlookSetting.New(
				acct: AccountSetting.New(outlookInfo.EncryptedEmailNotifyOnRead),
				local: LocalSetting.NewBool(config, "def_eeNotify"),
				defaultValue: true);

			// An account limit of -1 becomes 0 with the same lock, matching the local rule that 0
			// means unlimited; a null MaxDownloads stays null and gives an unset account setting.
			var maxDownloads = outlookInfo.MaxDownloads?.Value == -1 ?
				new OutlookInformationOptionInt() { Value = 0, Locked = outlookInfo.MaxDownloads.Locked } :
				outlookInfo.MaxDownloads;
			MaxDownloads = OutlookSetting.New(
				acct: AccountSetting.New(maxDownloads),
				local: LocalSetting.NewCustom<int>
				(
					config: config,
					getLocal: cfg =>
					{
						if (!cfg.Contains("def_maxDL"))
							return 0;

						// "unlimited" and text that does not parse as an integer both read as 0,
						// so "10" gives 10 while "abc" gives 0.
						return cfg["def_maxDL"] == "unlimited" ? 0 : cfg["def_maxDL"].TryParseInt() ?? 0;
					}, // get
					putLocal: (cfg, maxDL) => cfg["def_maxDL"] = maxDL == 0 ? "unlimited" : maxDL.ToString(), // put
					isSet: cfg => cfg.Contains("def_maxDL"), // isSet
					personalizationKey: "maxdownloads_personalized" // pk
				),
				defaultValue: 0);

			// This option has no account source, so only a stored local value or the default of 0
			// can apply.
			MaxDownloadsEE = OutlookSetting.New(
				acct: AccountSetting.Empty<int>(),
				local: LocalSetting.NewCustom<int>
				(
					config: config,
					getLocal: cfg =>
					{
						if (!cfg.Contains("def_eeMaxDL"))
							return 0;

						return cfg["def_eeMaxDL"] == "unlimited" ? 0 : cfg["def_eeMaxDL"].TryParseInt() ?? 0;
					}, // get
					putLocal: (cfg, maxDL) => cfg["def_eeMaxDL"] = maxDL == 0 ? "unlimited" : maxDL.ToString(), // put
					isSet: cfg => cfg.Contains("def_eeMaxDL"), // isSet
					personalizationKey: "eeMaxDownloads_personalized" // pk
				),
				defaultValue: 0);

			// Account and local values are both strings here; convertOut looks the name up in
			// NamedEnums.FileExpirationForever and falls back to SixMonths when the lookup gives
			// null.
			LinkExpiration = OutlookSetting.New(
				acct: AccountSetting.New(outlookInfo.LinkExpiration),
				local: LocalSetting.NewString(config, "expire"),
				convertOut: s => NamedEnums.FileExpirationForever[s] ?? Expiration.SixMonths,
				convertIn: exp => NamedEnums.FileExpirationForever[exp],
				defaultValue: Expiration.SixMonths
			);

			// Same conversion as LinkExpiration, read from the encrypted email account field and
			// the expireEE key.
			LinkExpirationEE = OutlookSetting.New(
				acct: AccountSetting.New(outlookInfo.EncryptedEmailExpiration),
				local: LocalSetting.NewString(config, "expireEE"),
				convertOut: s => NamedEnums.FileExpirationForever[s] ?? Expiration.SixMonths,
				convertIn: exp => NamedEnums.FileExpirationForever[exp],
				defaultValue: Expiration.SixMonths
			);

			RequestMask = OutlookSetting.New(
				acct: AccountSetting.New(outlookInfo.RequestText),
				local: LocalSetting.NewString(config, "reqmask"),
				defaultValue: Localized.DefaultRequestText
			);

			SendMask = OutlookSetting.New(
				acct: AccountSetting.New(outlookInfo.SendText),
				local: LocalSetting.NewString(config, "mask"),
				defaultValue: Localized.DefaultSendText
			);

			// Defaults to an empty string when neither the account nor the config supplies markup.
			BannerHTML = OutlookSetting.New(
				acct: AccountSetting.New(outlookInfo.BannerHTML),
				local: LocalSetting.NewString(config, "bannerHTML"),
				defaultValue: String.Empty
			);

			UseBanner = OutlookSetting.New(
				acct: AccountSetting.New(outlookInfo.UseBanner),
				local: LocalSetting.NewBool(config, "banner"),
				defaultValue: true
			);

			AutoConvert = OutlookSetting.New(
				acct: AccountSetting.New(outlookInfo.AutoConvert),
				local: LocalSetting.NewBool(config, "autoConvert"),
				defaultValue: true
			);

			// Copies the lock and value into an OutlookInformationOptionInt so the Int32 overload
			// of AccountSetting.New applies; a null ConvertAbove stays null and gives an unset
			// account setting.
			var convertAbove = outlookInfo.ConvertAbove == null ?
				null :
				new OutlookInformationOptionInt() { Locked = outlookInfo.ConvertAbove.Locked, Value = outlookInfo.ConvertAbove.Value };
			// convertOut runs on both the account value and the local value, so a local
			// violationBytes of 10485760 resolves to 10 while an account value of 10 passes
			// through unchanged.
			ConvertAboveMBs = OutlookSetting.New(
				acct: AccountSetting.New(convertAbove),
				local: LocalSetting.NewInt(config, "violationBytes"),
				convertOut: value => UpgradeFromBytesToMBs(value), // account is 100% sent in MB, convert local value to MB
				convertIn: value => Convert.ToInt32(value), // return value has to be in MBs
				defaultValue: DEFAULT_CONVERT_ABOVE_MBS
			);

			AttachLinkToFiles = OutlookSetting.New(
				acct: AccountSetting.New(outlookInfo.AttachPaperclip),
				local: LocalSetting.NewBool(config, "attachDummy"),
				defaultValue: true
			);
		}

		/// <summary>
		/// Values of 1048576 or more are treated as bytes and integer-divided by 1048576, so
		/// 5242880 becomes 5 and 1572864 becomes 1; smaller values are returned unchanged as
		/// megabytes.
		/// </summary>
		public static int UpgradeFromBytesToMBs(int value)
		{
			// code defensively here, since sometimes the config gets messed up
			// anything we read from the config file over a certain number is assumed to be in bytes
			if (value >= System.Math.Pow(1024, 2))
				value = value /= Convert.ToInt32(System.Math.Pow(1024, 2));

			return Convert.ToInt32(value);
		}
	}
}
