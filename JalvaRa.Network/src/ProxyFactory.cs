/*
 * Caches one IWebProxy built by ProxyConfiguration. It rebuilds the proxy only when none exists
 * yet, or when the configuration asks for a reset on network change and the network id has
 * changed. The same INetworkStatusManager feeds both the configuration and the change check.
 */
using System.Diagnostics;
using System.Net;
using JalvaRa.Diagnostics;

namespace JalvaRa.Network
{
	/// <summary>
	/// Factory method to create proxy settings.
	/// </summary>
	public class ProxyFactory
	{
		private IWebProxy _webProxy;
		private readonly INetworkStatusManager _networkStatusManager;
		private readonly ProxyConfiguration _proxyConfiguration;

		public ProxyFactory(INetworkStatusManager networkStatusManager)
		{
			_networkStatusManager = networkStatusManager;
			_proxyConfiguration = new ProxyConfiguration { NetworkStatusManager = networkStatusManager }; 
		}

		public IWebProxy GetProxy()
		{
			if (_webProxy == null ||
				(_proxyConfiguration.ResetProxyOnNetworkChange && NetworkHasChanged()))
			{
				_webProxy = _proxyConfiguration.GetProxy();
			}
			return _webProxy;
		}

		private bool NetworkHasChanged()
		{
			// A null ConfigurationNetworkId counts as a change, so with resets enabled the proxy
			// is rebuilt on each such call.
			var retval = _proxyConfiguration.ConfigurationNetworkId == null ||
						 _networkStatusManager.CurrentNetworkId != _proxyConfiguration.ConfigurationNetworkId;
            Trace.TraceInformation("NetworkHasChanged=" + retval);
			return retval;
		}
	}
}
