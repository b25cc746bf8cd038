/*
 * Drives a two-state dialog for uploading error logs. At first it shows a submit prompt with
 * Submit and Cancel buttons. The positive button starts the upload without awaiting it and logs an
 * analytics event. On success it stores the receipt id, switches to a success message, hides the
 * negative button and relabels the positive one to OK. From then on the same positive button just
 * closes the dialog, and an upload failure is logged and also closes it.
 */
using System;
using System.Threading.Tasks;
using GalaSoft.MvvmLight;
using GalaSoft.MvvmLight.Command;
using Mitero.Extensions;
using Mitero.Helpers;
using Mitero.Localization;
using Mitero.Services;
using Mitero.Services.Analytics;
using Mitero.Services.Analytics.Events;
using Mitero.Wpf.Messages;

namespace Mitero.Wpf.ViewModels.SubmitLogs
{
    public class SubmitLogsViewModel : ViewModelBase
    {
        /// <summary>
        /// Decides whether the positive button submits or closes. It is set only after an upload
        /// succeeds, so after a failure the next press submits again.
        /// </summary>
        private bool logsSent;

        private bool isBusy;
        private string messageText;
        private bool isNegativeButtonVisible;
        private string positiveButtonText;
        private string logReceiptId;

        public RelayCommand PositiveButtonCommand { get; set; }
        public RelayCommand NegativeButtonCommand { get; set; }
        public bool IsBusy
        {
            get => this.isBusy;
            set => this.Set(ref this.isBusy, value);
        }
        public string MessageText
        {
            get => this.messageText;
            set => this.Set(ref this.messageText, value);
        }
        public bool IsNegativeButtonVisible
        {
            get => this.isNegativeButtonVisible;
            set => this.Set(ref this.isNegativeButtonVisible, value);
        }
        public string PositiveButtonText
        {
            get => this.positiveButtonText;
            set => this.Set(ref this.positiveButtonText, value);
        }
        public string LogReceiptId
        {
            get => this.logReceiptId;
            set => this.Set(ref this.logReceiptId, value);
        }

        public SubmitLogsViewModel()
        {
            this.MessageText = Localized.SubmitLogsMessage;

            this.PositiveButtonText = Localized.Submit;

            this.PositiveButtonCommand = new RelayCommand(() =>
            {
                // RelayCommand takes a synchronous action, so the task is discarded with Forget.
                // Upload exceptions are caught inside ExecuteSubmitCommand itself.
                this.ExecuteSubmitCommand().Forget();
            });

            this.NegativeButtonCommand = new RelayCommand(this.ExecuteCancelCommand);

            this.IsNegativeButtonVisible = true;
        }

        private void ExecuteCancelCommand()
        {
            Messenger.Current.Send(new DialogCloseMessage(), this);
        }

        private async Task ExecuteSubmitCommand()
        {
            // Second press after a successful upload: the button now reads OK and only closes the
            // dialog.
            if (this.logsSent)
            {
                Messenger.Current.Send(new DialogCloseMessage(), this);
                return;
            }

            this.IsBusy = true;

            try
            {
                var analyticsService = ServiceLocator.Current.GetInstance<IAnalyticsService>();
                analyticsService.LogEvent(analyticsService.Events.Help.SendLogs);
                this.LogReceiptId = await ServiceLocator.Current.GetInstance<IUploadService>().UploadErrorLogsAsync(string.Empty);

                // IsBusy is cleared only on this path; the catch closes the dialog instead.
                this.IsBusy = false;

                this.logsSent = true;
                this.MessageText = Localized.SubmitLogsSuccessMessage;
                this.IsNegativeButtonVisible = false;
                this.PositiveButtonText = Localized.OK;
            }
            catch (Exception ex) 
            {
                LoggingHelper.LoggingService.Error(ex, "Unable to upload logs");

                Messenger.Current.Send(new DialogCloseMessage(), this);
            }
        }
    }
}
