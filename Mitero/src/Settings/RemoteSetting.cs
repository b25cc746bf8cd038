/*
 * Turns the server's Outlook information options into typed RemoteSetting values, each carrying a
 * Locked flag and a converted value, for OutlookAccountSettings to combine with local settings.
 * The static Create overloads handle string, int and bool options, and turn a null option into an
 * empty, unlocked setting with a null value. RemoteSettings first derives the share and request
 * expirations from account preferences. When info is present, it then overwrites some options on
 * info according to those preferences before converting them.
 */
using System;
using Mitero.Wpf.Enumerations;
using ShareFile.Api.Client.Models;
using Mitero.Extensions;
using Mitero;
using ShareAccessLevel = Mitero.Wpf.Enumerations.ShareAccessLevel;

namespace Mitero.Settings
{
    /// <summary>
    /// Locked and Value are fixed at construction; the parameterless form leaves Locked false and
    /// Value null.
    /// </summary>
    public class RemoteSetting<T> where T : class
    {
        public bool Locked { get; }
        public T Value { get; }

        /// <summary>
        /// Required for deserialization
        /// </summary>
        public RemoteSetting()
        {
        }

        public RemoteSetting(bool locked, T value)
        {
            Locked = locked;
            Value = value;
        }
    }

    public static class RemoteSetting
    {
        /// <summary>
        /// Locked is copied and the raw string is passed through convert, whose result may itself
        /// be null.
        /// </summary>
        public static RemoteSetting<Boxed<T>> Create<T>(OutlookInformationOptionString option, Func<string, Boxed<T>> convert) where T : struct
        {
            if (option == null)
            {
                return new RemoteSetting<Boxed<T>>();
            }

            return new RemoteSetting<Boxed<T>>(option.Locked, convert(option.Value));
        }

        /// <summary>
        /// Does the same for integer options, such as the expiration day counts.
        /// </summary>
        public static RemoteSetting<Boxed<T>> Create<T>(OutlookInformationOptionInt option, Func<int, Boxed<T>> convert) where T : struct
        {
            if (option == null)
            {
                return new RemoteSetting<Boxed<T>>();
            }

            return new RemoteSetting<Boxed<T>>(option.Locked, convert(option.Value));
        }

        /// <summary>
        /// The bool, int and string overloads store the option's value directly, without a
        /// converter.
        /// </summary>
        public static RemoteSetting<Boxed<bool>> Create(OutlookInformationOptionBool option)
        {
            if (option == null)
            {
                return new RemoteSetting<Boxed<bool>>();
            }

            return new RemoteSetting<Boxed<bool>>(option.Locked, option.Value);
        }

        public static RemoteSetting<Boxed<int>> Create(OutlookInformationOptionInt option)
        {
            if (option == null)
            {
                return new RemoteSetting<Boxed<int>>();
            }

            return new RemoteSetting<Boxed<int>>(option.Locked, option.Value);
        }

        public static RemoteSetting<string> Create(OutlookInformationOptionString option)
        {
            if (option == null)
            {
                return new RemoteSetting<string>();
            }

            return new RemoteSetting<string>(option.Locked, option.Value);
        }
    }

    public class RemoteSettings
    {
        public RemoteSettings(OutlookInformation info, AccountPreferences preferences)
        {
            // SetAdminSetting runs before the null check, so ShareExpiration and RequestExpiration
            // are set even without info. All other properties stay null in that case.
            SetAdminSetting(preferences);
            if (info == null)
            {
                return;
            }

            // The overrides below write new options into the passed info object itself, so the
            // caller's instance changes. LoginRequired is stored as the enum's name string, which
            // InfoLevelConverter parses back.
            if (preferences != null)
            {
                // Check if allowed download access
                if (preferences.SharePreferences?.SendShareLinkShareAccessLevels.Enum.GetValueOrDefault() == 0)
                {
                    info.DownloadInfoLevel = new OutlookInformationOptionString
                    {
                        Locked = true,
                        Value = ShareAccessLevel.LoginRequired.ToString()
                    };
                }

                // When login is required on download, encrypted email recipient verification is
                // locked to LoginRequired.
                if (preferences.RequireLoginOnDownload.GetValueOrDefault())
                {
                    info.EncryptedEmailRecipientVerification = new OutlookInformationOptionString()
                    {
                        Locked = true,
                        Value = ShareAccessLevel.LoginRequired.ToString()
                    };
                }

                // An empty allowed request-link set locks uploads to LoginRequired.
                if (preferences.SharePreferences?.RequestShareLinkShareAccessLevels.Enum.GetValueOrDefault() == 0)
                {
                    info.UploadInfoLevel = new OutlookInformationOptionString()
                    {
                        Locked = true,
                        Value = ShareAccessLevel.LoginRequired.ToString()
                    };
                }
            }
            
            // MaxDownloads is locked at 0 whatever the server sent.
            info.MaxDownloads = new OutlookInformationOptionInt
            {
                Locked = true,
                Value = 0
            };

            DownloadInfoLevel = RemoteSetting.Create(info.DownloadInfoLevel, InfoLevelConverter);
            UploadInfoLevel = RemoteSetting.Create(info.UploadInfoLevel, InfoLevelConverter);
            NotifyOnDownload = RemoteSetting.Create(info.NotifyOnDownload);
            NotifyOnUpload = RemoteSetting.Create(info.NotifyOnUpload);
            MaxDownloads = RemoteSetting.Create(info.MaxDownloads);
            RequestText = RemoteSetting.Create(info.RequestText);
            SendText = RemoteSetting.Create(info.SendText);
            BannerHTML = RemoteSetting.Create(info.BannerHTML);
            UseBanner = RemoteSetting.Create(info.UseBanner);
            AutoConvert = RemoteSetting.Create(info.AutoConvert);
            ConvertAbove = RemoteSetting.Create(info.ConvertAbove);
            AttachPaperclip = RemoteSetting.Create(info.AttachPaperclip);
            EncryptedEmailRecipientVerification = RemoteSetting.Create(info.EncryptedEmailRecipientVerification, InfoLevelConverter);
            EncryptedEmailNotifyOnRead = RemoteSetting.Create(info.EncryptedEmailNotifyOnRead);
        }

        public RemoteSetting<Boxed<ShareAccessLevel>> DownloadInfoLevel { get; set; }
        public RemoteSetting<Boxed<ShareAccessLevel>> UploadInfoLevel { get; set; }
        public RemoteSetting<Boxed<bool>> NotifyOnDownload { get; set; }
        public RemoteSetting<Boxed<bool>> NotifyOnUpload { get; set; }
        public RemoteSetting<Boxed<int>> MaxDownloads { get; set; }
        public RemoteSetting<Boxed<Expiration>> ShareExpiration { get; set; }
        public RemoteSetting<string> RequestText { get; set; }
        public RemoteSetting<string> SendText { get; set; }
        public RemoteSetting<string> BannerHTML { get; set; }
        public RemoteSetting<Boxed<bool>> UseBanner { get; set; }
        public RemoteSetting<Boxed<bool>> AutoConvert { get; set; }
        public RemoteSetting<Boxed<int>> ConvertAbove { get; set; }
        public RemoteSetting<Boxed<bool>> AttachPaperclip { get; set; }
        public RemoteSetting<Boxed<ShareAccessLevel>> EncryptedEmailRecipientVerification { get; set; }
        public RemoteSetting<Boxed<Expiration>> RequestExpiration { get; set; }
        public RemoteSetting<Boxed<bool>> EncryptedEmailNotifyOnRead { get; set; }

        /// <summary>
        /// Any parse failure yields null instead of throwing, so an unrecognized level reaches the
        /// setting as a null value. OutlookAccountSettings then falls back to LoginRequired.
        /// </summary>
        private Boxed<ShareAccessLevel> InfoLevelConverter(string value)
        {
            try
            {
                return value.ParseEnum<ShareAccessLevel>();
            }
            catch (Exception)
            {
                return null;
            }
        }

        /// <summary>
        /// Maps a day count to an Expiration through the FileExpirationNever lookup.
        /// </summary>
        private Boxed<Expiration> ExpirationConverter(int value)
        {
            return new Boxed<Expiration>(NamedEnums.FileExpirationNever.GetExpirationByNumberValue(value));
        }

        /// <summary>
        /// Returns a new unlocked option on each call, since SetAdminSetting changes Value on its
        /// own copy.
        /// </summary>
        private OutlookInformationOptionInt CreateDefaultExpirationSetting()
        {
            return new OutlookInformationOptionInt
            {
                Locked = false,
                Value = 183
            };
        }

        /// <summary>
        /// This sets ShareExpiration and RequestExpiration by using admin prefereneces. This is enforced through Mitero for some reason instead of on the server. 
        /// </summary>
        /// <param name="preferences"></param>
        private void SetAdminSetting(AccountPreferences preferences)
        {
            var share = CreateDefaultExpirationSetting();
            var request = CreateDefaultExpirationSetting();

            // Preference day counts override the defaults only when SharePreferences also exists,
            // even though the counts are read from preferences itself. Locked stays false either
            // way.
            if(preferences != null && preferences.SharePreferences != null)
            {
                if(preferences.ShareIDMaxExpirationDays.HasValue)
                {
                    share.Value = preferences.ShareIDMaxExpirationDays.Value;
                }

                if(preferences.RequestIDMaxExpirationDays.HasValue)
                {
                    request.Value = preferences.RequestIDMaxExpirationDays.Value;
                }
            }

            // Both options are always non-null here, so these Create calls never return the empty
            // setting.
            ShareExpiration = RemoteSetting.Create(share, ExpirationConverter);
            RequestExpiration = RemoteSetting.Create(request, ExpirationConverter);
        }
    }
}
