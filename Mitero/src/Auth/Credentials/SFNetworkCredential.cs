/*
 * Extends a network credential with the authentication type and resource URI it applies to, so
 * credentials can be stored and registered on the client per host and scheme.
 */
using System;
using System.Net;
using System.Security;

namespace Mitero.Auth.Credentials
{
    public class SfNetworkCredential : NetworkCredential
    {
        public string AuthenticationType { get; }
        public Uri ResourceUri { get; }

        public SfNetworkCredential(string authenticationType, Uri resourceUri, string userName, SecureString password, string domain) : base(userName, password, domain)
        {
            AuthenticationType = authenticationType;
            ResourceUri = resourceUri;
        }

        /// <summary>
        /// String-password overload, used when credentials are rebuilt from storage.
        /// </summary>
        public SfNetworkCredential(string authenticationType, Uri resourceUri, string userName, string password, string domain) : base(userName, password, domain)
        {
            AuthenticationType = authenticationType;
            ResourceUri = resourceUri;
        }
    }
}
