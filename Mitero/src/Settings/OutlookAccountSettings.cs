/*
 * Keeps the per-account sharing defaults (access levels, notifications, download limits,
 * expirations, message text, banner, conversion) as Setting objects. Each is built from three
 * sources: the value stored in the settings provider, an optional server-side value and a
 * fallback. The constructor loads from storage alone. RefreshFromApiAsync fetches the server's
 * Outlook information and the cached account preferences, wraps them in RemoteSettings, rebuilds
 * every setting and writes them back through Save. Access-level and expiration settings pass
 * through adjustment methods that clamp them to what the account preferences allow.
 */
using System;
using System.Threading.Tasks;
using Mitero;
using Mitero.Extensions;
using Mitero.Localization;
using Mitero.Services;
using ShareFile.Api.Client;
using ShareFile.Api.Client.Models;
using Mitero.Wpf.Enumerations;
using Mitero.Wpf.Extensions;
using ShareAccessLevel = Mitero.Wpf.Enumerations.ShareAccessLevel;

namespace Mitero.Settings
{
    public class OutlookAccountSettings : IOutlookAccountSettings
    {
        /// <summary>
        /// Prepended to the error and warning log messages of this class.
        /// </summary>
        private const string LogPrefix = "[OutlookAccountSettings]";

        /// <summary>
        /// Fallback for ConvertAboveMBs when a stored value is absent and no server value exists.
        /// </summary>
        public const int DEFAULT_CONVERT_ABOVE_MBS = 5;
        private readonly ISettingsProvider settingsProvider;
        private readonly ILoggingService loggingService;

        public Setting<Boxed<ShareAccessLevel>> InfoForDownload { get; set; }
        public Setting<Boxed<ShareAccessLevel>> InfoForUpload { get; set; }
        public Setting<Boxed<ShareAccessLevel>> InfoForEncryptedEmail { get; set; }
        public Setting<Boxed<Boolean>> NotifyOnDownload { get; set; }
        public Setting<Boxed<Boolean>> NotifyOnUpload { get; set; }
        public Setting<Boxed<Boolean>> NotifyOnEncryptedEmailRead { get; set; }
        public Setting<Boxed<int>> MaxDownloads { get; set; }
        public Setting<Boxed<int>> MaxDownloadsEE { get; set; }
        public Setting<Boxed<Expiration>> LinkExpiration { get; set; }
        public Setting<Boxed<Expiration>> LinkExpirationEE { get; set; }
        public Setting<Boxed<Expiration>> RequestExpiration { get; set; }
        public Setting<string> RequestMask { get; set; }
        public Setting<string> SendMask { get; set; }
        public Setting<Boxed<bool>> UseBanner { get; set; }
        public Setting<string> BannerHTML { get; set; }
        public Setting<Boxed<bool>> AutoConvert { get; set; }
        public Setting<Boxed<int>> ConvertAboveMBs { get; set; }
        public Setting<Boxed<bool>> AttachLinkToFiles { get; set; }
        public Setting<Boxed<Boolean>> ShareLatestVersion { get; set; }

        public OutlookAccountSettings(ISettingsProvider settingsProvider, ILoggingService loggingService)
        {
            this.settingsProvider = settingsProvider ?? throw new ArgumentNullException(nameof(settingsProvider));
            this.loggingService = loggingService ?? throw new ArgumentNullException(nameof(loggingService));
            // With no remote settings or preferences, each setting comes only from stored data or
            // its fallback. Null preferences also affect the adjustments: InfoForEncryptedEmail is
            // forced to LoginRequired, the access-level checks leave values unchanged and
            // RequestExpiration is capped at six months. LinkExpiration and LinkExpirationEE take
            // their cap from the file box expiration days when those are set and not -1, or six
            // months otherwise.
            LoadSettings();
        }

        /// <summary>
        /// Every property is replaced by a new Setting, so an in-memory change not yet saved is
        /// lost on reload. The string keys here must match the nameof keys written in Save.
        /// </summary>
        private void LoadSettings(RemoteSettings remoteSettings = null, AccountPreferences preferences = null)
        {
            // The fallback is the server's value when remoteSettings and its value are non-null,
            // otherwise LoginRequired. The adjustment then checks the result against the allowed
            // share access levels, and true selects the download (send-link) rules.
            InfoForDownload = LoadSetting("InfoForDownload", remoteSettings?.DownloadInfoLevel, remoteSettings?.DownloadInfoLevel.Value ?? ShareAccessLevel.LoginRequired, s => GetAdjustedInfoForAccessLevelSetting(s, preferences, true));
            InfoForUpload = LoadSetting("InfoForUpload", remoteSettings?.UploadInfoLevel, remoteSettings?.UploadInfoLevel.Value ?? ShareAccessLevel.LoginRequired, s => GetAdjustedInfoForAccessLevelSetting(s, preferences, false));
            InfoForEncryptedEmail = LoadSetting("InfoForEncryptedEmail", remoteSettings?.EncryptedEmailRecipientVerification, remoteSettings?.EncryptedEmailRecipientVerification.Value ?? ShareAccessLevel.LoginRequired, s => GetAdjustedInfoForEncryptedEmail(s, preferences));
            NotifyOnDownload = LoadSetting("NotifyOnDownload", remoteSettings?.NotifyOnDownload, true);
            NotifyOnUpload = LoadSetting("NotifyOnUpload", remoteSettings?.NotifyOnUpload, true);
            NotifyOnEncryptedEmailRead = LoadSetting("NotifyOnEncryptedEmailRead", remoteSettings?.EncryptedEmailNotifyOnRead, true);
            // MaxDownloads falls back to 0, and RemoteSettings always locks the server value at 0.
            // MaxDownloadsEE has no server counterpart, so it comes only from storage or 0.
            MaxDownloads = LoadSetting("MaxDownloads", remoteSettings?.MaxDownloads, 0);
            MaxDownloadsEE = LoadSetting("MaxDownloadsEE", null, new Boxed<int>(0));
            // Both link expirations draw on the same server ShareExpiration and the same
            // share-side cap (download = true), while RequestExpiration uses the request-side cap.
            LinkExpiration = LoadSetting("LinkExpiration", remoteSettings?.ShareExpiration, remoteSettings?.ShareExpiration.Value ?? Expiration.SixMonths, s => AdjustExpirationFromPreferences(s, preferences, true));
            LinkExpirationEE = LoadSetting("LinkExpirationEE", remoteSettings?.ShareExpiration, remoteSettings?.ShareExpiration.Value ?? Expiration.SixMonths, s => AdjustExpirationFromPreferences(s, preferences, true));
            RequestExpiration = LoadSetting("RequestExpiration", remoteSettings?.RequestExpiration, remoteSettings?.RequestExpiration.Value ?? Expiration.SixMonths, s => AdjustExpirationFromPreferences(s, preferences, false));
            // Text masks fall back to the localized defaults, or to an empty string when those are
            // null.
            RequestMask = LoadSetting("RequestMask", remoteSettings?.RequestText, Localized.DefaultRequestText ?? String.Empty);
            SendMask = LoadSetting("SendMask", remoteSettings?.SendText, Localized.DefaultSendText ?? String.Empty);
            UseBanner = LoadSetting("UseBanner", remoteSettings?.UseBanner, true);
            BannerHTML = LoadSetting("BannerHTML", remoteSettings?.BannerHTML, String.Empty);
            AutoConvert = LoadSetting("AutoConvert", remoteSettings?.AutoConvert, true);
            ConvertAboveMBs = LoadSetting("ConvertAboveMBs", remoteSettings?.ConvertAbove, DEFAULT_CONVERT_ABOVE_MBS);
            AttachLinkToFiles = LoadSetting("AttachLinkToFiles", remoteSettings?.AttachPaperclip, true);
            // ShareLatestVersion likewise has no server value.
            ShareLatestVersion = LoadSetting("ShareLatestVersion", null, new Boxed<bool>(true));
        }

        /// <summary>
        /// This sis used to get the Outlook Information from the server, and combine the results with our local settings.
        /// </summary>
        /// <param name="api"></param>
        /// <returns>Task</returns>
        /// <exception cref="ArgumentNullException"></exception>
        public async Task RefreshFromApiAsync(IShareFileClient api)
        {
            if (api == null)
            {
                throw new ArgumentNullException(nameof(api));
            }

            var info = await api.Accounts.GetOutlookInformation().ExecuteAsync();
            // Both null checks return without reloading or saving, so a failed lookup leaves the
            // previously loaded values in place.
            if (info == null)
            {
                loggingService.Error($"{LogPrefix} GetOutlookInformation returned null.");
                return;
            }

            // Preferences come from the account cached in the settings provider, not from this API
            // call.
            var preferences = settingsProvider.ShareFileSettings.Account?.Preferences;
            if (preferences == null)
            {
                loggingService.Error($"{LogPrefix} Account.Preferences returned null.");
                return;
            }

            // RemoteSettings may lock or overwrite options on info before converting them.
            // LoadSettings then rebuilds every setting from storage plus these values, and Save
            // persists them all.
            var remoteSettings = new RemoteSettings(info, preferences);
            LoadSettings(remoteSettings, preferences);
            Save();
        }


        /// <summary>
        /// The flag returned by TryGetValue is not checked, so data is passed on as TryGetValue
        /// left it. How stored data, the remote value and the fallback are weighed is up to
        /// Setting. The adjustment receives the combined setting, and a null result means the
        /// unadjusted setting is kept.
        /// </summary>
        private Setting<T> LoadSetting<T>(string key, RemoteSetting<T> remote, [NotNull] T fallbackValue, Func<Setting<T>, Setting<T>> adjustmentMethod = null) where T : class
        {
            settingsProvider.TryGetValue(key, out SettingData<T> data);

            var setting = new Setting<T>(data, remote, fallbackValue);
            var adjustedValue = adjustmentMethod?.Invoke(setting);

            if (adjustedValue == null)
            {
                adjustedValue = setting;
            }

            return adjustedValue;
        }

        /// <summary>
        /// The cap starts at six months. When the preference lookup reports a day count, a count
        /// from 0 to 365 maps through GetExpirationByDates. If that call throws, six months is kept
        /// and a warning is logged. Any other count removes the cap by using Never. Example: 90
        /// days gives the expiration for 90 days, while 400 days, or a request limit of -1, gives
        /// Never.
        /// </summary>
        private Setting<Boxed<Expiration>> AdjustExpirationFromPreferences(Setting<Boxed<Expiration>> setting, AccountPreferences preferences, bool download)
        {
            var newMaxExpiration = Expiration.SixMonths;
            var adjust = download ? AdjustShareExpirationByFileBox(preferences) : AdjustRequestExpirationByFileBox(preferences);

            if (adjust.Item1)
            {
                var days = adjust.Item2;
                if (days <= 365 && days >= 0)
                {
                    try
                    {
                        newMaxExpiration = FileExpiration.GetExpirationByDates(days);
                    }
                    catch (Exception e)
                    {
                        loggingService.Warn(e, $"{LogPrefix} Unable to get default max expiration of {days} days.");
                    }
                }
                else
                {
                    newMaxExpiration = Expiration.Never;
                }
            }

            // The chosen value is compared against the computed cap, and the result is
            // passed on as the value with the computed cap in both remaining arguments.
            var newExpirationValue = CheckLocalValue(setting.Value, newMaxExpiration);

            return setting.Set(newExpirationValue, newMaxExpiration, newMaxExpiration);
        }

        /// <summary>
        /// Never as the cap skips the comparison entirely. Otherwise both expirations are turned
        /// into dates counted from the same moment. The chosen value survives when it ends no later
        /// than the cap, and a value ending after the cap's date is replaced by the cap.
        /// </summary>
        private Expiration CheckLocalValue(Expiration value, Expiration maxExpiration)
        {
            if (maxExpiration == Expiration.Never)
            {
                return value;
            }

            // Reading the clock once keeps the two dates from drifting apart between separate
            // reads.
            var today = DateTime.Now;
            var linkExpirationDate = FileExpiration.GetExpirationDate(value, today);
            var enforceLinkExpirationDate = FileExpiration.GetExpirationDate(maxExpiration, today);

            if (linkExpirationDate <= enforceLinkExpirationDate)
            {
                return value;
            }

            return maxExpiration;
        }



        /// <summary>
        /// The account preference wins unless it is absent or -1; in those cases the file box
        /// expiration days decide. Item1 tells whether a cap applies and Item2 gives the days.
        /// </summary>
        private Tuple<bool, int> AdjustShareExpirationByFileBox(AccountPreferences preferences)
        {
            if (preferences?.ShareIDMaxExpirationDays is int days && days != -1)
            {
                return new Tuple<bool, int>(true, days);
            }

            return AdjustByFileBox();
        }

        /// <summary>
        /// Only the account preference counts here; there is no file box fallback. Unlike the share
        /// path, -1 is returned as a day count, and the caller turns it into Never.
        /// </summary>
        private Tuple<bool, int> AdjustRequestExpirationByFileBox(AccountPreferences preferences)
        {
            if (preferences?.RequestIDMaxExpirationDays is int daysRequest)
            {
                return new Tuple<bool, int>(true, daysRequest);
            }

            return new Tuple<bool, int>(false, -1);
        }

        /// <summary>
        /// Reports the file box expiration days when they are set and not -1. The second pattern
        /// reads the same property again only to exclude -1. A result of (false, -1) means no cap
        /// applies, and the caller keeps six months.
        /// </summary>
        private Tuple<bool, int> AdjustByFileBox()
        {
            if (settingsProvider?.ShareFileSettings?.FileBox?.ExpirationDays is int { } expirationDays &&
                (!(settingsProvider?.ShareFileSettings?.FileBox?.ExpirationDays is int neverExpire) || neverExpire != -1))
            {
                return new Tuple<bool, int>(true, expirationDays);
            }

            return new Tuple<bool, int>(false, -1);
        }


        /// <summary>
        /// Logs the value before and after the check, and always returns the result of Set, even
        /// when the value is unchanged.
        /// </summary>
        private Setting<Boxed<ShareAccessLevel>> GetAdjustedInfoForAccessLevelSetting(Setting<Boxed<ShareAccessLevel>> setting, AccountPreferences preferences, bool download)
        {
            var currentSettingValue = setting.Value.Value;
            var newSettingValue = GetAdjustedValueInfoForAccessLevel(setting.Value.Value, preferences, setting.CanConfigure, download, setting);

            loggingService.Info($"AccessLevel: before adjust, value: {currentSettingValue}, after adjust, value: {newSettingValue}");

            return setting.Set(new Boxed<ShareAccessLevel>(newSettingValue));
        }

        /// <summary>
        /// Adjusts only when preferences and their SharePreferences exist and the setting's
        /// CanConfigure is true; otherwise the value is returned as given. Download uses the
        /// send-link allowed levels and upload the request-link levels. A disallowed value is
        /// replaced by the setting's DefaultValue.
        /// </summary>
        private ShareAccessLevel GetAdjustedValueInfoForAccessLevel(ShareAccessLevel value,
                                                                    AccountPreferences preferences, 
                                                                    bool canConfigure, 
                                                                    bool download,
                                                                    Setting<Boxed<ShareAccessLevel>> setting)
        {
            if (preferences != null && canConfigure && preferences.SharePreferences != null)
            {
                if (download)
                {
                    CheckInfoForDownloadValidation(ref value, preferences, setting.DefaultValue);
               }
                else
                {
                    CheckInfoForUploadValidation(ref value, preferences, setting.DefaultValue);
                }
            }

            return value;
        }

        /// <summary>
        /// A null allowed set is read by GetValueOrDefault as no flags, which fails the check for
        /// any non-zero flag.
        /// </summary>
        private void CheckInfoForDownloadValidation(ref ShareAccessLevel value, AccountPreferences preferences, ShareAccessLevel adjustValue)
        {
            // LoginRequired is a special case since it indicates public share or login required instead of being its own level
            if (!preferences.SharePreferences.SendShareLinkShareAccessLevels.Enum.GetValueOrDefault().HasFlag(value.ToShareAccessLevels()) &&
                value != ShareAccessLevel.LoginRequired)
            {
                value = adjustValue;
            }
        }

        /// <summary>
        /// Applies the same rule against the request-link levels for upload settings.
        /// </summary>
        private void CheckInfoForUploadValidation(ref ShareAccessLevel value, AccountPreferences preferences, ShareAccessLevel adjustValue)
        {
            if (!preferences.SharePreferences.RequestShareLinkShareAccessLevels.Enum.GetValueOrDefault().HasFlag(value.ToShareAccessLevels())
                && value != ShareAccessLevel.LoginRequired)
            {
                value = adjustValue;
            }
        }

        /// <summary>
        /// Encrypted email keeps its value only when it is NameAndEmail and the send-link levels
        /// allow it. Any other value, or missing preferences, becomes LoginRequired. Unlike the
        /// other access levels, CanConfigure is not consulted.
        /// </summary>
        private Setting<Boxed<ShareAccessLevel>> GetAdjustedInfoForEncryptedEmail(Setting<Boxed<ShareAccessLevel>> setting, AccountPreferences preferences)
        {
            if (preferences == null || preferences.SharePreferences == null)
            {
                return setting.Set(new Boxed<ShareAccessLevel>(ShareAccessLevel.LoginRequired));
            }

            if (preferences.SharePreferences.SendShareLinkShareAccessLevels.Enum.GetValueOrDefault().HasFlag(setting.Value.Value.ToShareAccessLevels()) && setting.Value.Value == ShareAccessLevel.NameAndEmail)
            {
                return setting;
            }

            return setting.Set(new Boxed<ShareAccessLevel>(ShareAccessLevel.LoginRequired));
        }

        /// <summary>
        /// Keys come from nameof, so each must equal the string literal used when that setting is
        /// loaded. The provider's Save runs only after every entry has been written.
        /// </summary>
        public void Save()
        {
            settingsProvider[nameof(InfoForDownload)] = InfoForDownload.ToSettingData();
            settingsProvider[nameof(InfoForUpload)] = InfoForUpload.ToSettingData();
            settingsProvider[nameof(InfoForEncryptedEmail)] = InfoForEncryptedEmail.ToSettingData();
            settingsProvider[nameof(NotifyOnDownload)] = NotifyOnDownload.ToSettingData();
            settingsProvider[nameof(NotifyOnUpload)] = NotifyOnUpload.ToSettingData();
            settingsProvider[nameof(NotifyOnEncryptedEmailRead)] = NotifyOnEncryptedEmailRead.ToSettingData();
            settingsProvider[nameof(MaxDownloads)] = MaxDownloads.ToSettingData();
            settingsProvider[nameof(MaxDownloadsEE)] = MaxDownloadsEE.ToSettingData();
            settingsProvider[nameof(LinkExpiration)] = LinkExpiration.ToSettingData();
            settingsProvider[nameof(LinkExpirationEE)] = LinkExpirationEE.ToSettingData();
            settingsProvider[nameof(RequestExpiration)] = RequestExpiration.ToSettingData();
            settingsProvider[nameof(RequestMask)] = RequestMask.ToSettingData();
            settingsProvider[nameof(SendMask)] = SendMask.ToSettingData();
            settingsProvider[nameof(UseBanner)] = UseBanner.ToSettingData();
            settingsProvider[nameof(BannerHTML)] = BannerHTML.ToSettingData();
            settingsProvider[nameof(AutoConvert)] = AutoConvert.ToSettingData();
            settingsProvider[nameof(ConvertAboveMBs)] = ConvertAboveMBs.ToSettingData();
            settingsProvider[nameof(AttachLinkToFiles)] = AttachLinkToFiles.ToSettingData();
            settingsProvider[nameof(ShareLatestVersion)] = ShareLatestVersion.ToSettingData();

            settingsProvider.Save();
        }
    }
}
