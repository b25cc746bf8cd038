using System.Linq;
using GalaSoft.MvvmLight;
using Mitero.Wpf.ViewModels.EncryptedEmail;
using Mitero.Wpf.ViewModels.ItemBrowser;
using Mitero.Wpf.ViewModels.MessageHeader;
using Mitero.Wpf.ViewModels.OptionsDialog;

namespace Mitero
{
    /// <summary>
    /// Hands the views the view models kept in the container (one instance each, the encrypted
    /// mail's one per mail). The Clear methods drop the kept instances, so the next request builds
    /// a fresh one, e.g. after the user changed.
    /// </summary>
    public class ViewModelLocator
    {
        public static HelpOptionsViewModel HelpOptionsViewModel => Ioc.ServiceLocator.GetInstance<HelpOptionsViewModel>();

        /// <summary>The view model of the encrypted mail with this EntryID (one per mail).</summary>
        public static IEncryptedEmailViewModel GetEncryptedEmailViewModel(string entryId) => Ioc.ServiceLocator.GetInstance<IEncryptedEmailViewModel>(entryId);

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
            if (ioc == null || !ioc.IsRegistered<T>())
            {
                return;
            }

            // Every created instance, the keyed ones included.
            foreach (var instance in ioc.GetAllCreatedInstances<T>().ToList())
            {
                (instance as ICleanup)?.Cleanup();
                ioc.Unregister(instance);
            }
        }
    }
}
