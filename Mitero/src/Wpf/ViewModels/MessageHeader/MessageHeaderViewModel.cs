using System;
using System.Threading.Tasks;
using GalaSoft.MvvmLight;
using GalaSoft.MvvmLight.Command;
using Microsoft.Office.Interop.Outlook;
using Mitero.Localization;
using Mitero.Mail;
using Mitero.Services;
using Mitero.Services.Analytics;
using Mitero.Wpf.Messages;
using ShareFile.Api.Client;
using ShareFile.Api.Client.Models;
using Exception = System.Exception;

namespace Mitero.Wpf.ViewModels.MessageHeader
{
    /// <summary>
    /// Header shown above a sent message that carries a share: it names the share and lets the
    /// sender revoke it. The share is found through the share URI the message carries.
    /// </summary>
    public class MessageHeaderViewModel : ViewModelBase, IMessageHeaderViewModel
    {
        private const string LogPrefix = "[MessageHeaderViewModel]";

        private readonly IShareFileClient shareFileClient;
        private readonly IAnalyticsService analyticsService;
        private readonly ILoggingService loggingService;

        private Uri shareUri;
        private Share share;
        private bool canDisplay;
        private bool isRevoked;

        public MessageHeaderViewModel(IShareFileClient shareFileClient, IAnalyticsService analyticsService, ILoggingService loggingService)
        {
            this.shareFileClient = shareFileClient;
            this.analyticsService = analyticsService;
            this.loggingService = loggingService;

            RevokeCommand = new RelayCommand(ExecuteRevokeCommand, () => CanDisplay && !IsRevoked);
        }

        public bool CanDisplay
        {
            get => canDisplay;
            private set
            {
                Set(ref canDisplay, value);
                RevokeCommand.RaiseCanExecuteChanged();
            }
        }

        public bool IsRevoked
        {
            get => isRevoked;
            private set
            {
                Set(ref isRevoked, value);
                RevokeCommand.RaiseCanExecuteChanged();
            }
        }

        public Share Share
        {
            get => share;
            private set
            {
                Set(ref share, value);
                RaisePropertyChanged(nameof(ShareTitle));
            }
        }

        public string ShareTitle => Share?.Title;

        public RelayCommand RevokeCommand { get; }

        /// <summary>
        /// Looks up the share named by the message; the header shows only when the share can be
        /// read from the account. Each call starts from a clean state.
        /// </summary>
        public async Task InitializeAsync(MailItem mailItem)
        {
            if (mailItem == null)
            {
                throw new ArgumentNullException(nameof(mailItem));
            }

            CanDisplay = false;
            IsRevoked = false;
            Share = null;
            shareUri = null;

            if (!Uri.TryCreate(mailItem.GetShareUrl(), UriKind.Absolute, out var uri))
            {
                return;
            }

            try
            {
                var found = await shareFileClient.Shares.Get(uri).ExecuteAsync();
                if (found == null)
                {
                    return;
                }

                shareUri = found.url ?? uri;
                Share = found;
                CanDisplay = true;
            }
            catch (Exception ex)
            {
                loggingService.Error(ex, $"{LogPrefix} Unable to read the share of the selected message.");
            }
        }

        /// <summary>
        /// Deletes the share, so its links stop working for every recipient.
        /// </summary>
        public async Task RevokeShareAccessAsync()
        {
            if (shareUri == null || IsRevoked)
            {
                return;
            }

            try
            {
                await shareFileClient.Shares.Delete(shareUri).ExecuteAsync();
                IsRevoked = true;
                CanDisplay = false;
                analyticsService.LogEvent(analyticsService.Events.Mail.RevokeShare);
            }
            catch (Exception ex)
            {
                loggingService.Error(ex, $"{LogPrefix} Unable to revoke share {shareUri}.");
            }
        }

        /// <summary>
        /// Asks the hosting region to confirm before revoking.
        /// </summary>
        private void ExecuteRevokeCommand()
        {
            Messenger.Current.Send(new ShowRevokeMessageBoxMessage(Localized.RevokeAccessButton), this);
        }
    }
}
