/*
 * Builds an OAuthService for token operations such as refresh. It runs on a new ShareFileClient
 * that copies the base URI and configuration of the located shared client, and it uses the client
 * id and secret of a resolved control plane. Any exception is logged and null is returned instead
 * of throwing.
 */
using Mitero.Services;
using ShareFile.Api.Client;

namespace Mitero.Auth
{
    public class OAuthServiceFactory : IOAuthServiceFactory
    {
        const string LogPrefix = "[OAuthServiceFactory]";

        public ShareFile.Api.Client.Security.Authentication.OAuth2.IOAuthService GetInstance(ShareFileControlPlane controlPlane = null)
        {
            try
            {
                var shareFileClient = ServiceLocator.Current.GetInstance<IShareFileClient>();
                var client = new ShareFileClient(shareFileClient.BaseUri.ToString(), shareFileClient.Configuration);

                var authSettings = ServiceLocator.Current.GetInstance<ISettingsProvider>().AuthSettings;

                // Takes the API control plane name from the saved token, else from the
                // preconfigured value. With neither set, it uses the default plane's own ApiCP.
                string apiCp = authSettings.Token?.ApiControlPlane ?? authSettings.PreconfiguredApiControlPlane ?? ShareFileControlPlanes.Values.Default.ApiCP;
                // An explicit controlPlane argument always wins. If the name lookup yields null,
                // the default plane is used.
                var resolvedControlPlane = controlPlane
                    ?? ShareFileControlPlanes.Values[apiCp]
                    ?? ShareFileControlPlanes.Values.Default;

                return new ShareFile.Api.Client.Security.Authentication.OAuth2.OAuthService((IShareFileClient)client, resolvedControlPlane.ClientId, resolvedControlPlane.ClientSecret);
            }
            catch (System.Exception ex)
            {
                ServiceLocator.Current.GetInstance<ILoggingService>().Error(ex, $"{LogPrefix} Unable to create and instance of OAuthService.");
                return null;
            }
        }
    }
}
