using System;

namespace JalvaRa.Network
{
	/// <summary>
	/// What the proxy code needs to know about the network the machine is on.
	/// </summary>
	public interface INetworkStatusManager
	{
		bool IsTrustedActiveDirectoryNetworkAvailable { get; }

		/// <summary>
		/// Identifies the current network; a different value means the machine moved to another network.
		/// </summary>
		Guid? CurrentNetworkId { get; }
	}
}
