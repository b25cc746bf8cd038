using System.Runtime.CompilerServices;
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
    /// shown only when the selected message can be decrypted. The WPF view is made only when
    /// there is something to show, so the view model's work does not depend on it.
    /// </summary>
    public class EncryptedEmailFormRegionHost : ADXOlForm
    {
        private const string LogPrefix = "[EncryptedEmailFormRegionHost]";

        // An EncryptedEmailControlBase once made; typed object so the region loads without WPF.
        private object view;
        private IEncryptedEmailViewModel viewModel;
        private string entryId;
        private string messageHtml;

        /// <summary>
        /// Loads the message into the region. Each message has its own view model, kept under its
        /// EntryID (a reply to it takes the decrypted text from there), since a view model decrypts
        /// only once.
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
                    UseViewModel(ViewModelLocator.GetEncryptedEmailViewModel(mailItem.EntryID));
                    entryId = mailItem.EntryID;
                }

                await viewModel.InitializeAsync(mailItem);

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
            messageHtml = null;

            // The view model sends with itself as the token.
            Messenger.Current.Register<UpdateEncryptedEmailHtmlMessage>(this, newViewModel, message =>
            {
                messageHtml = message.MessageHtml;
                if (view != null)
                {
                    ShowHtml();
                }
            });
            Messenger.Current.Register<HideEncryptedEmailFormRegionMessage>(this, newViewModel, _ => OnUiThread(Hide));
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        private void AttachView()
        {
            if (view == null)
            {
                var factory = new EncryptedEmailViewFactory(
                    Ioc.ServiceLocator.GetInstance<IWebView2Service>(),
                    Ioc.ServiceLocator.GetInstance<ILoggingService>());
                var control = factory.Get();
                Controls.Add(new ElementHost { Dock = DockStyle.Fill, Child = control });
                view = control;
            }

            ((EncryptedEmailControlBase)view).DataContext = viewModel;
            ShowHtml();
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        private void ShowHtml()
        {
            if (messageHtml != null)
            {
                ((EncryptedEmailControlBase)view).SetWebBrowserDocumentText(messageHtml);
            }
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
                (view as System.IDisposable)?.Dispose();
            }

            base.Dispose(disposing);
        }
    }
}
