/*
 * Asynchronously turns a NetworkCredential, subdomain, control plane string and preferred SAML
 * provider into a SamlAuthenticationResponse.
 */
using System.Net;
using System.Threading.Tasks;

namespace Mitero.Auth.SAML
{
    public interface ISamlAuthentication
    {
        Task<SamlAuthenticationResponse> GetSamlToken(NetworkCredential credentials, string subdomain, string appControlPlane,
            string preferredSamlProvider);
    }
}
