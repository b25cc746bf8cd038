// Stands in for JalvaRa.Utils.NetworkAvailability from the JalvaRa utility library (not served by any registry here):
// asks the machine's network interfaces whether any network can be reached.
using System.Linq;
using System.Net.NetworkInformation;

namespace JalvaRa.Utils
{
	public static class NetworkAvailability
	{
		/// <summary>
		/// True when at least one interface other than loopback and tunnels is up.
		/// </summary>
		public static bool IsAvailable()
		{
			return NetworkInterface.GetAllNetworkInterfaces().Any(n =>
				n.OperationalStatus == OperationalStatus.Up &&
				n.NetworkInterfaceType != NetworkInterfaceType.Loopback &&
				n.NetworkInterfaceType != NetworkInterfaceType.Tunnel);
		}
	}
}
