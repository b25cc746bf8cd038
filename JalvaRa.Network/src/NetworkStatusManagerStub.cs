/*
 * Always reports a trusted Active Directory network and Guid.Empty as the current network id.
 */
using System;

namespace JalvaRa.Network
{
    class NetworkStatusManagerStub:INetworkStatusManager
    {
        public bool IsTrustedActiveDirectoryNetworkAvailable { get { return true; } }
        public Guid? CurrentNetworkId { get { return Guid.Empty;} }
    }
}
