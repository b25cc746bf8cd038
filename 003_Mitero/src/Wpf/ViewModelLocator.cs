using GalaSoft.MvvmLight;
using Mitero.Wpf.ViewModels.EncryptedEmail;
using Mitero.Wpf.ViewModels.ItemBrowser;
using Mitero.Wpf.ViewModels.MessageHeader;
using Mitero.Wpf.ViewModels.OptionsDialog;

namespace Mitero
{
    /// <summary>
    /// Hands the views the view models kept in the container (one instance each). The Clear
    /// methods drop the kept instance, so the next request builds a fresh one, e.g. after the
    /// user changed.
    /// </summary>
    public class ViewModelLocator
    {
        public static HelpOptionsViewModel HelpOptionsViewModel => Ioc.ServiceLocator.GetInstance<HelpOptionsViewModel>();

        public static IEncryptedEmailViewModel EncryptedEmailViewModel => Ioc.ServiceLocator.GetInstance<IEncryptedEmailViewModel>();

        public static IMessageHeaderViewModel MessageHeaderViewModel => Ioc.ServiceLocator.GetInstance<IMessageHeaderViewModel>();

        public static IItemBrowserViewModel ItemBrowserViewModel => Ioc.ServiceLocator.GetInstance<IItemBrowserViewModel>();

        public static void ClearEncryptedEmailViewModel()
        {
            Clear<IEncryptedEmailViewModel>();
        }

        public static void ClearMessageHeaderViewModel()
        {
            Clear<IMessageHeaderViewModel>();
        }

        private static void Clear<T>() where T : class
        {
            var ioc = Ioc.ServiceLocator;
            if (ioc == null || !ioc.IsRegistered<T>() || !ioc.ContainsCreated<T>())
            {
                return;
            }

            var instance = ioc.GetInstance<T>();
            (instance as ICleanup)?.Cleanup();
            ioc.Unregister(instance);
        }
    }
}
