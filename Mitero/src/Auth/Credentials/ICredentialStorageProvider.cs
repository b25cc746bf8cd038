/*
 * Contract to store SfNetworkCredential entries, fetch one by Uri, list them all, and delete one,
 * with deletion returning a bool.
 */
using System;
using System.Collections.Generic;

namespace Mitero.Auth.Credentials
{
    public interface ICredentialStorageProvider
    {
        void StoreNetworkCredential(SfNetworkCredential credential);
        SfNetworkCredential GetNetworkCredential(Uri uri);
        IEnumerable<SfNetworkCredential> GetNetworkCredentials();
        bool DeleteNetworkCredential(SfNetworkCredential credential);
    }
}
