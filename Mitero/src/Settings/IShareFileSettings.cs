/*
 * Exposes ShareFile account, user, session, folder and feature state. Only User, the request
 * target folder id and name, and MaxCanaryVersion can be assigned. RefreshFromApiAsync takes an
 * API client and a session to update the values.
 */
using Mitero.Enums;
using ShareFile.Api.Client;
using ShareFile.Api.Client.Models;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace Mitero.Settings
{
    public interface IShareFileSettings
    {
        Account Account { get; }
        AccountUser User { get; set; }
        Session Session { get; }
        Folder FileBox { get; }
        Folder EncryptedEmailFolder { get; }
        IEnumerable<ShareAccessRight> AccessRights { get; }
        /// <summary>
        /// Id and name are set separately, and nothing here keeps them matched.
        /// </summary>
        string RequestTargetFolderId { get; set; }
        string RequestTargetFolderName { get; set; }
        bool WorkflowsEnabled { get; }
        bool ConnectorSharingEnabled { get; }
        bool IsArchiveAccount { get; }
        System.Version MaxCanaryVersion { get; set; }
        VirusStrictness VirusStrictness { get; }

        void Save();
        Task RefreshFromApiAsync(IInternalShareFileClient api, Session session);
    }
}
