using System.Net;

namespace JalvaRa.Network
{
	/// <summary>
	/// Creates HTTP requests that go through the configured proxy.
	/// </summary>
	public static class HttpWebRequestFactory
	{
		/// <summary>
		/// The proxy comes from the given factory, or, when it is null, from the saved configuration read afresh.
		/// A URI that is not http or https throws InvalidCastException.
		/// </summary>
		public static HttpWebRequest CreateWebRequest(string uri, ProxyFactory proxyFactory, bool useDefaultCredentials)
		{
			var request = (HttpWebRequest)WebRequest.Create(uri);
			request.Proxy = proxyFactory != null ? proxyFactory.GetProxy() : new ProxyConfiguration().GetProxyFromSavedConfig();
			request.UseDefaultCredentials = useDefaultCredentials;
			return request;
		}
	}
}
