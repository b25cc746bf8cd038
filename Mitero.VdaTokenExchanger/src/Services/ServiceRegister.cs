/*
 * Binds each interface the token exchange depends on to its concrete type in the given container,
 * so TokenExchanger's constructor parameters can be resolved from it.
 */
using GalaSoft.MvvmLight.Ioc;
using Mitero.Auth.VdaSSO;
using Mitero.Services;

namespace Mitero.VdaTokenExchanger.Services
{
    public class ServiceRegister : IServiceRegister
    {
        public void RegisterServices(SimpleIoc ioc, params IViewModelProvider[] providers)
        {
            // A factory lambda is used here so the fixed log file name can be passed in.
            ioc.Register<ILoggingService>(() => new LoggingService("tokenexchange.log"));
            ioc.Register<IVdaSsoAuthentication, VdaSsoAuthentication>();
            ioc.Register<IHttpWebRequestService, HttpWebRequestService>();
            ioc.Register<IVdaSsoTokenProvider, VdaSsoTokenProvider>();
            ioc.Register<IVdaSsoTokenStorageProvider, VdaSsoTokenStorageProvider>();
            ioc.Register<ITokenExchanger, TokenExchanger>();
        }
    }
}
