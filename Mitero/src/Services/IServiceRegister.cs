using GalaSoft.MvvmLight.Ioc;

namespace Mitero.Services
{
    /// <summary>
    /// Registers services and view-model providers in the MvvmLight SimpleIoc container.
    /// </summary>
    public interface IServiceRegister
    {
        /*
         * Both IViewModelProvider *and* params IViewModelProvider[] are here.
         * Should we opt to use a more explicit registration rmode like "bootstrap"
         * that overhead can be removed in favor of the providers.
         */ 
        void RegisterServices(SimpleIoc ioc, params IViewModelProvider[] providers);
    }
}
