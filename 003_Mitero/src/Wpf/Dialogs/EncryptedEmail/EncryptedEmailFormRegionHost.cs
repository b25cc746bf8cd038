using System;
using System.Windows.Forms;
using System.Windows.Forms.Integration;
using AddinExpress.OL;
using Microsoft.Office.Interop.Outlook;
using Mitero.Services;
using Mitero.Services.WebView2;
using Mitero.Wpf.Controls.EncryptedEmail;
using Mitero.Wpf.Messages;
using Mitero.Wpf.ViewModels.EncryptedEmail;
using Exception = System.Exception;

namespace Mitero.Wpf.Dialogs.EncryptedEmail
{
    /// <summary>
    /// Reading-pane region that shows the decrypted body of an encrypted message. The region is
    /// shown only when the selected message can be decrypted.
    /// </summary>
    public class EncryptedEmailFormRegionHost : ADXOlForm
    {
        private const string LogPrefix = "[EncryptedEmailFormRegionHost]";

        private readonly EncryptedEmailControlBase view;
        private IEncryptedEmailViewModel viewModel;
        private string entryId;

        public EncryptedEmailFormRegionHost()
        {
            var factory = new EncryptedEmailViewFactory(
                Ioc.ServiceLocator.GetInstance<IWebView2Service>(),
                Ioc.ServiceLocator.GetInstance<ILoggingService>());
            view = factory.Get();
            Controls.Add(new ElementHost { Dock = DockStyle.Fill, Child = view });
        }

        /// <summary>
        /// Loads the message into the region. A different message gets a fresh view model, since
        /// a view model decrypts only once.
        /// </summary>
        public async void RefreshViewModel(MailItem mailItem)
        {
            if (mailItem == null)
            {
                return;
            }

            try
            {
                if (viewModel == null || mailItem.EntryID != entryId)
                {
                    ViewModelLocator.ClearEncryptedEmailViewModel();
                    UseViewModel(ViewModelLocator.EncryptedEmailViewModel);
                    entryId = mailItem.EntryID;
                }

                await viewModel.InitializeAsync(mailItem);

                if (viewModel.CanDisplay)
                {
                    Show();
                }
                else
                {
                    Hide();
                }
            }
            catch (Exception ex)
            {
                Ioc.ServiceLocator.GetInstance<ILoggingService>().Error(ex, $"{LogPrefix} Unable to show the encrypted message.");
                Hide();
            }
        }

        private void UseViewModel(IEncryptedEmailViewModel newViewModel)
        {
            Messenger.Current.Unregister(this);
            viewModel = newViewModel;
            view.DataContext = newViewModel;

            // The view model sends with itself as the token.
            Messenger.Current.Register<UpdateEncryptedEmailHtmlMessage>(this, newViewModel, message => view.SetWebBrowserDocumentText(message.MessageHtml));
            Messenger.Current.Register<HideEncryptedEmailFormRegionMessage>(this, newViewModel, _ => OnUiThread(Hide));
        }

        private void OnUiThread(System.Action action)
        {
            if (InvokeRequired)
            {
                BeginInvoke(action);
            }
            else
            {
                action();
            }
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing)
            {
                Messenger.Current.Unregister(this);
                (view as IDisposable)?.Dispose();
            }

            base.Dispose(disposing);
        }
    }
}
