/*
 * Keeps the account's settings in memory. The constructor reads each value from the settings
 * provider and fills in an empty account, user or list, or false, where nothing is stored. Save
 * writes every persisted value back under its key and then commits. RefreshFromApiAsync replaces
 * the session, account, file box and capability flags from the API but stores nothing, so a caller
 * that wants the refreshed values kept must call Save afterwards.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Mitero.Enums;
using Mitero.Services;
using Mitero.Services.Capabilities;
using ShareFile.Api.Client;
using ShareFile.Api.Client.Models;
using Keys = Mitero.Settings.SettingsProviderKeys.ShareFileSettings;

namespace Mitero.Settings
{
    /// <summary>
    /// The signed-in account's state, read from settings once in the constructor and written back by
    /// Save. The session and the encrypted email folder live in memory only.
    /// </summary>
    public class ShareFileSettings : IShareFileSettings
    {
        /// <summary>
        /// This key is not one of the shared Keys; the value under it is stored inside a Boxed
        /// wrapper.
        /// </summary>
        private const string VirusStrictnessKey = "ShareFileSettings.VirusStrictness";

        private readonly ISettingsProvider settingsProvider;

        public ShareFileSettings(ISettingsProvider settingsProvider)
        {
            this.settingsProvider = settingsProvider ?? throw new ArgumentNullException(nameof(settingsProvider));

            // Like User, an empty account until one signs in.
            Account = settingsProvider.GetValueOrDefault<Account>(Keys.Account) ?? new Account { Subdomains = new List<string>(), Preferences = new AccountPreferences() };
            User = settingsProvider.GetValueOrDefault<AccountUser>(Keys.User) ?? new AccountUser();
            // Unlike Account, User and AccessRights, FileBox gets no fallback and stays null when
            // nothing is stored.
            FileBox = settingsProvider.GetValueOrDefault<Folder>(Keys.FileBox);
            AccessRights = settingsProvider.GetValueOrDefault<List<ShareAccessRight>>(Keys.AccessRights) ?? new List<ShareAccessRight>();
            // These two and MaxCanaryVersion may also be null when never saved.
            RequestTargetFolderId = settingsProvider.GetValueOrDefault<string>(Keys.RequestTargetFolderId);
            RequestTargetFolderName = settingsProvider.GetValueOrDefault<string>(Keys.RequestTargetFolderName);
            MaxCanaryVersion = settingsProvider.GetValueOrDefault<Version>(Keys.MaxCanaryVersion);
            WorkflowsEnabled = settingsProvider.GetValueOrDefault(Keys.WorkflowsEnabled, false);
            ConnectorSharingEnabled = settingsProvider.GetValueOrDefault(Keys.ConnectorSharingEnabled, false);
            IsArchiveAccount = settingsProvider.GetValueOrDefault(Keys.IsArchiveAccount, false);
            // The value must be read as Boxed<VirusStrictness>, as Save writes it. When nothing is
            // stored, the default wrapper yields DontBlockUnscannedAndInfected.
            VirusStrictness = settingsProvider.GetValueOrDefault(VirusStrictnessKey, new Boxed<VirusStrictness>(VirusStrictness.DontBlockUnscannedAndInfected)).Value;
        }

        public Account Account { get; private set; }
        public AccountUser User { get; set; }
        public Session Session { get; private set; }
        public Folder FileBox { get; private set; }
        public Folder EncryptedEmailFolder { get; private set; }
        public IEnumerable<ShareAccessRight> AccessRights { get; private set; }
        public string RequestTargetFolderId { get; set; }
        public string RequestTargetFolderName { get; set; }
        public bool WorkflowsEnabled { get; private set; }
        public bool ConnectorSharingEnabled { get; private set; }
        public bool IsArchiveAccount { get; private set; }
        public Version MaxCanaryVersion { get; set; }
        public VirusStrictness VirusStrictness { get; private set; }

        public void Save()
        {
            settingsProvider[Keys.Account] = Account;
            settingsProvider[Keys.User] = User;
            settingsProvider[Keys.FileBox] = FileBox;
            // AccessRights is exposed as an IEnumerable, so it is copied into a List to match the
            // List<ShareAccessRight> type the constructor reads back. Null is written as null.
            settingsProvider[Keys.AccessRights] = AccessRights?.ToList();
            settingsProvider[Keys.RequestTargetFolderId] = RequestTargetFolderId;
            settingsProvider[Keys.RequestTargetFolderName] = RequestTargetFolderName;
            settingsProvider[Keys.MaxCanaryVersion] = MaxCanaryVersion;
            settingsProvider[Keys.WorkflowsEnabled] = WorkflowsEnabled;
            settingsProvider[Keys.ConnectorSharingEnabled] = ConnectorSharingEnabled;
            settingsProvider[Keys.IsArchiveAccount] = IsArchiveAccount;
            settingsProvider[VirusStrictnessKey] = new Boxed<VirusStrictness>(VirusStrictness);

            // Commits only after every key has been assigned, so the stored values are written as
            // one set.
            settingsProvider.Save();
        }

        /// <summary>
        /// Reloads the account with its preferences, for users allowed one the file box folder, and
        /// whether the account allows workflows and connector sharing. Nothing is saved here.
        /// </summary>
        public async Task RefreshFromApiAsync(IInternalShareFileClient api, Session session)
        {
            if (api == null)
            {
                throw new ArgumentNullException(nameof(api));
            }

            // Set before any awaited call, so the new session stays even if a later API call
            // throws and leaves the rest unrefreshed.
            Session = session;
            Account = await api.Accounts.Get().Expand("Preferences").ExecuteAsync().ConfigureAwait(false);

            // When the user may not use a file box, FileBox keeps whatever was loaded or refreshed
            // before. When the returned item is not a Folder, the cast makes it null.
            if (User?.CanUseFileBox == true)
            {
                FileBox = await api.Items.Get(api.Items.GetAlias(ItemAlias.FileBox)).Expand("Zone").ExecuteAsync().ConfigureAwait(false) as Folder;
            }

            // If this call throws, Account and FileBox are already replaced but the two flags keep
            // their earlier values.
            var capabilities = await ServiceLocator.Current.GetInstance<ICapabilityService>().GetAccountCapabilitiesAsync(force: true).ConfigureAwait(false);
            WorkflowsEnabled = capabilities.SupportsWorkflows();
            ConnectorSharingEnabled = capabilities.SupportsConnectorSharing();
        }
    }
}
