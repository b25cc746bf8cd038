/*
 * Supplies an IOAuthService; the control plane argument is optional and defaults to null.
 */
using ShareFile.Api.Client.Security.Authentication.OAuth2;

namespace Mitero.Auth
{
    public interface IOAuthServiceFactory
    {
        IOAuthService GetInstance(ShareFileControlPlane controlPlane = null);
    }
}
