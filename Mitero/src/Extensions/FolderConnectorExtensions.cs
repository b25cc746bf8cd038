using System;
using Mitero.Extensions;
using ShareFile.Api.Client.Models;

// The connector sign-in calls these without importing Mitero.Extensions.
namespace Mitero.Auth.Connector
{
    public static class FolderConnectorExtensions
    {
        /// <summary>
        /// The connector address to sign in to for the folder: its content address, whose host gets
        /// the credentials, whose path names the connector API and whose "root" parameter is
        /// passed on to a forms sign-in.
        /// </summary>
        public static Uri GetHostUri(this Folder folder)
        {
            return folder.GetUrl();
        }

        /// <summary>
        /// The name shown when asking for the connector's credentials: the folder's name, else
        /// the connector API's name.
        /// </summary>
        public static string GetConnectorName(this Folder folder)
        {
            return string.IsNullOrEmpty(folder.Name) ? folder.GetProvider() : folder.Name;
        }
    }
}
