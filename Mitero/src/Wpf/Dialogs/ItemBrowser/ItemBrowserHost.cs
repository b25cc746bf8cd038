/*
 * Shows the item browser view for a view model taken from the service locator. The window closes
 * when that view model sends its close message and shows its validation errors in a nested message
 * box. Result and ShareOptions are read straight from the view model.
 */
using System.Collections.Generic;
using System.Windows.Forms;
using Mitero.Extensions;
using Mitero.ShareInfo;
using Mitero.Wpf.Dialogs.MessageBox;
using Mitero.Wpf.Messages;
using Mitero.Wpf.Models;
using Mitero.Wpf.ViewModels.ItemBrowser;
using Mitero.Wpf.ViewModels.MessageBox;
using Mitero.Wpf.Views.ItemBrowser;
using ShareFile.Api.Client.Models;

namespace Mitero.Wpf.Dialogs.ItemBrowser
{
    /// <summary>
    /// Lets the user pick items of the account. Result is null when the browser was cancelled or
    /// closed, otherwise the picked items.
    /// </summary>
    public class ItemBrowserHost : BaseHostWindow
    {
        private readonly IItemBrowserViewModel viewModel;

        public ItemBrowserHost(ItemBrowserOptions options)
        {
            Text = Mitero.Localization.Localized.InsertFileTitle;
            viewModel = Ioc.ServiceLocator.GetInstance<IItemBrowserViewModel>();
            HostedView.Attach(this, new ItemBrowserView(viewModel));

            // OK only when the view model holds a result. A close without a result counts as
            // cancelled.
            Messenger.Current.Register<DialogCloseMessage>(this, viewModel, _ => this.CloseWith(viewModel.Result != null ? DialogResult.OK : DialogResult.Cancel));
            Messenger.Current.Register<ValidationErrorMessage>(this, viewModel, ShowValidationError);

            // The reset is not awaited, so the window can appear before the browser has loaded its
            // items.
            viewModel.ResetAsync(options).Forget();
        }

        public IEnumerable<Item> Result => viewModel.Result;

        public ShareOptions ShareOptions => viewModel.ShareOptions;

        private void ShowValidationError(ValidationErrorMessage message)
        {
            // Opened modally over this window, so the browser waits until the warning is
            // dismissed.
            var messageBox = new MessageBoxHost(new MessageBoxViewModel
            {
                MessageHeaderText = message.Title,
                MessageText = message.Message,
                MessageIcon = MessageBoxIconType.WarningOrange
            })
            {
                // Without a message title, the box takes the browser's own title.
                Text = message.Title ?? Text
            };
            messageBox.ShowDialog(this);
        }
    }
}
