/*
 * Settable holder for app and API control planes, subdomain and SAML provider.
 */
namespace Mitero.Auth
{
	public class SsoConfiguration
	{
		public string AppCP { get; set; }
		public string ApiCP { get; set; }
		public string Subdomain { get; set; }
		public string SamlProvider { get; set; }
	}
}
