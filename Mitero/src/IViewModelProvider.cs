/*
 * Registers view models into the given SimpleIoc container, with a logger passed alongside.
 */
using Mitero.Services;

namespace Mitero
{
    public interface IViewModelProvider
    {
        void RegisterViewModels(GalaSoft.MvvmLight.Ioc.SimpleIoc ioc, ILoggingService logger);
    }
}
