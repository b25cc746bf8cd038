/*
 * Loads and shows the decrypted content of an Outlook mail item that carries an encrypted-email
 * link. InitializeAsync first checks for an online login and a live connection, then reads the
 * link from the mail item. If a link is found, GetMessageContentAsync fetches the email, decrypts
 * its content and attachment list, and publishes the HTML through the messenger; when a step
 * fails, a hide message is sent instead. isInitialized marks the instance as loaded, so later
 * calls only re-send the cached HTML, and it is cleared on exceptions so a retry is possible.
 * DownloadCommand opens the same link in the default browser when it is an http or https address.
 */
using System;
using System.Diagnostics;
using System.Threading.Tasks;
using GalaSoft.MvvmLight;
using GalaSoft.MvvmLight.Command;
using Mitero.EncryptedEmail;
using Mitero.Extensions;
using Mitero.Helpers;
using Mitero.Mail;
using Mitero.Services;
using Mitero.Services.Analytics;
using Mitero.Services.Analytics.Events;
using Mitero.Services.Connection;
using Mitero.Wpf.Messages;
using Microsoft.Office.Interop.Outlook;
using ShareFile.Api.Client.Models;

namespace Mitero.Wpf.ViewModels.EncryptedEmail
{
    public class EncryptedEmailViewModel : ViewModelBase, IEncryptedEmailViewModel
    {
        private readonly ILoggingService loggingService;

        private bool isInitialized;
        /// <summary>
        /// Holds the link read from the mail item and is shared with the download command. It stays
        /// null until a link is read, and Uri.TryCreate rejects null, so pressing download early
        /// only logs a warning.
        /// </summary>
        private string encryptedEmailUrl;
        private bool isBusy;
        private bool hasAttachments;
        private string attachmentList;

        /// <summary>
        /// Has no change notification. It turns true as soon as a link is found, before the content
        /// is fetched, and false again when fetching or decrypting fails.
        /// </summary>
        public bool CanDisplay { get; private set; }

        public bool IsBusy
        {
            get => this.isBusy;

            private set
            {
                this.isBusy = value;
                this.RaisePropertyChanged(nameof(this.IsBusy));
            }
        }

        public bool HasAttachments
        {
            get => this.hasAttachments;
            set
            {
                this.hasAttachments = value;
                this.RaisePropertyChanged(nameof(this.HasAttachments));
            }
        }

        public string AttachmentList
        {
            get => this.attachmentList;
            set
            {
                this.attachmentList = value;
                this.RaisePropertyChanged(nameof(this.AttachmentList));
            }
        }

        public string MessageContent { get; private set; }

        public RelayCommand DownloadCommand { get; }

        public EncryptedEmailViewModel(ILoggingService loggingService)
        {
            this.loggingService = loggingService;

            // Goes through the setter, so PropertyChanged is raised even during construction.
            this.IsBusy = false;

            this.DownloadCommand = new RelayCommand(this.ExecuteDownloadCommand);
        }

        public async Task InitializeAsync(MailItem mailItem)
        {
            if (mailItem == null)
            {
                throw new ArgumentNullException(nameof(mailItem));
            }

            if (this.isInitialized)
            {
                // Once we are init'd we may get at this point again, just update the UI with the HTML body
                if (this.MessageContent != null)
                {
                    Messenger.Current.Send(new UpdateEncryptedEmailHtmlMessage(this.MessageContent), this);
                }

                return;
            }

            // Both checks return without setting isInitialized and without a hide message, so a
            // later call checks them again from scratch.
            if (!ServiceLocator.Current.GetInstance<ILoginService>().LoggedInOnline)
            {
                return;
            }

            if (!ServiceLocator.Current.GetInstance<IConnectionService>().IsConnected())
            {
                return;
            }

            // Set before the first await, so a second call made while loading is still running
            // takes the early-return path instead of starting a second fetch; MessageContent is
            // still null then, so that call sends nothing.
            this.isInitialized = true;

            this.IsBusy = true;

            try
            {
                this.encryptedEmailUrl = mailItem.GetEncryptedEmailUrl();
                    
                if (!string.IsNullOrWhiteSpace(this.encryptedEmailUrl))
                {
                    // If there was an encrypted email link at the bottom of the email, enable this scenario!
                    this.CanDisplay = true;

                    await this.GetMessageContentAsync();
                }
            }
            catch (Exception ex)
            {
                // Failures are logged, the region is hidden and isInitialized is cleared, so a
                // later call can retry on this instance.
                this.loggingService.Error(ex, "Error getting Encrypted Email.");
                this.CanDisplay = false;
                this.IsBusy = false;
                this.isInitialized = false;
                Messenger.Current.Send(new HideEncryptedEmailFormRegionMessage(), this);
            }
        }

        private async Task GetMessageContentAsync()
        {
            // A null result is handled here rather than by the caller's catch, which only sees
            // exceptions, so isInitialized stays true and later calls take the early-return path.
            var email = await EncryptedEmailManager.GetEncryptedEmailAsync(this.encryptedEmailUrl).ContinueOnUIThread();

            if (email == null)
            {
                // The pulldown will still be invisible. The region will disappear if one already existed from a previous interaction.
                this.CanDisplay = false;
                Messenger.Current.Send(new HideEncryptedEmailFormRegionMessage(), this);

                return;
            }

            // Assigned before the null check, so after a failed decrypt MessageContent stays null
            // and later InitializeAsync calls send no HTML update.
            this.MessageContent = await EncryptedEmailManager.GetMessageContentAsync(email);

            if (this.MessageContent == null)
            {
                this.loggingService.Warn("Unable to Decrypt message content");
                this.CanDisplay = false;
                Messenger.Current.Send(new HideEncryptedEmailFormRegionMessage(), this);

                return;
            }

            // HasAttachments is only switched on here, and only when the attachment string is
            // non-blank.
            this.AttachmentList = EncryptedEmailManager.GetAttachmentsAsString(email);
            if (!string.IsNullOrWhiteSpace(this.AttachmentList))
            {
                this.HasAttachments = true;
            }

            // Sent with this instance as sender, like the resend on the already-initialized path,
            // and before IsBusy is cleared.
            Messenger.Current.Send(new UpdateEncryptedEmailHtmlMessage(this.MessageContent), this);

            this.IsBusy = false;
        }

        private void ExecuteDownloadCommand()
        {
            try
            {
                // Only absolute http or https URIs get past this check. A relative string or a
                // file: URI is logged and ignored.
                if (!Uri.TryCreate(this.encryptedEmailUrl, UriKind.Absolute, out var uri) ||
                    (uri.Scheme != Uri.UriSchemeHttp && uri.Scheme != Uri.UriSchemeHttps))
                {
                    this.loggingService.Warn("Encrypted Email Url is not a web address.");
                    return;
                }

                // Passes the absolute URI string to the shell to open. Any exception it throws is
                // logged and not rethrown.
                Process.Start(uri.AbsoluteUri);
            }
            catch (Exception ex)
            {
                this.loggingService.Error(ex, "Unable to open Encrypted Email Url in browser.");
            }
        }
    }
}
