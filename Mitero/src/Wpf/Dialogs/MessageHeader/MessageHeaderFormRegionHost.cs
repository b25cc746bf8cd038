/*
 * Shows a header above the selected mail. RefreshViewModel links the region to the view model it
 * gets from ViewModelLocator and loads the mail into it, then shows or hides the region. A revoke
 * request from that view model opens a confirmation box, and after a revoke the view model decides
 * again whether the region is shown. The view is created on first show and gets the current view
 * model as its data context each time.
 */
using System.Runtime.CompilerServices;
using System.Windows.Forms;
using System.Windows.Forms.Integration;
using AddinExpress.OL;
using Microsoft.Office.Interop.Outlook;
using Mitero.Localization;
using Mitero.Services;
using Mitero.Wpf.Controls.MessageHeader;
using Mitero.Wpf.Dialogs.MessageBox;
using Mitero.Wpf.Messages;
using Mitero.Wpf.ViewModels.MessageBox;
using Mitero.Wpf.ViewModels.MessageHeader;
using Exception = System.Exception;

namespace Mitero.Wpf.Dialogs.MessageHeader
{
    /// <summary>
    /// Reading-pane region above a sent message with a share: it names the share and offers to
    /// revoke it after a confirmation. The WPF view is made only when the region is shown.
    /// </summary>
    public class MessageHeaderFormRegionHost : ADXOlForm
    {
        private const string LogPrefix = "[MessageHeaderFormRegionHost]";

        // A MessageHeaderControl once made; typed object so the region loads without WPF.
        private object view;
        private IMessageHeaderViewModel viewModel;

        public async void RefreshViewModel(MailItem mailItem)
        {
            if (mailItem == null)
            {
                return;
            }

            try
            {
                // The locator can hand back the same instance for every mail, so the message
                // registration is renewed only when the instance changes.
                var current = ViewModelLocator.MessageHeaderViewModel;
                if (!ReferenceEquals(current, viewModel))
                {
                    // Drops the registration for the previous view model, so its revoke requests
                    // no longer reach this region.
                    Messenger.Current.Unregister(this);
                    viewModel = current;
                    Messenger.Current.Register<ShowRevokeMessageBoxMessage>(this, current, ConfirmRevoke);
                }

                // If this throws, the catch below hides the region.
                await viewModel.InitializeAsync(mailItem);
                ShowOrHide();
            }
            catch (Exception ex)
            {
                Ioc.ServiceLocator.GetInstance<ILoggingService>().Error(ex, $"{LogPrefix} Unable to show the message header.");
                Hide();
            }
        }

        /// <summary>
        /// An async void message handler. An exception from the revoke is not caught here, unlike
        /// in RefreshViewModel.
        /// </summary>
        private async void ConfirmRevoke(ShowRevokeMessageBoxMessage message)
        {
            var confirm = new MessageBoxHost(new MessageBoxViewModel
            {
                MessageHeaderText = message.Message,
                MessageText = "Recipients will no longer be able to open the files of this message.",
                Buttons = MessageBoxButtonType.RevokeCancel,
                MessageIcon = MessageBoxIconType.WarningOrange
            })
            {
                Text = Localized.RevokeAccessButton
            };

            // Any result other than OK, including closing the box, leaves the share untouched.
            if (confirm.ShowDialog(this) != DialogResult.OK)
            {
                return;
            }

            await viewModel.RevokeShareAccessAsync();
            // The revoke may change CanDisplay, so the region is shown or hidden again.
            ShowOrHide();
        }

        private void ShowOrHide()
        {
            if (viewModel.CanDisplay)
            {
                AttachView();
                Show();
            }
            else
            {
                Hide();
            }
        }

        /// <summary>
        /// Without inlining, the MessageHeaderControl and ElementHost references stay inside this
        /// method and are resolved only when it runs.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        private void AttachView()
        {
            if (view == null)
            {
                var control = new MessageHeaderControl();
                Controls.Add(new ElementHost { Dock = DockStyle.Fill, Child = control });
                view = control;
            }

            ((MessageHeaderControl)view).DataContext = viewModel;
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing)
            {
                // Unregistering stops the messenger from calling ConfirmRevoke on a disposed
                // region.
                Messenger.Current.Unregister(this);
            }

            base.Dispose(disposing);
        }
    }
}
