/*
 * Contract for toggling connector SSO capabilities and for attempting connector single sign-on,
 * which reports failure as false.
 */
using System;
using System.Threading.Tasks;

namespace Mitero.Auth.Connector.SSO
{
    public interface IConnectorWorkspaceSsoService
    {
        Task<bool> TryAuthenticateAsync(string provider, Uri hostUri);

        Task LoadAsync();

        void Unload();
    }
}
