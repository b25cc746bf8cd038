/*
 * Drives the update dialog from a single DialogMode value; changing it refreshes IsBusy, the
 * message text and whether OK can run. The mode is set at construction and can be replaced later
 * through the public setter. OK closes the dialog with a DialogCloseMessage whose token is this
 * view model, and the release notes command opens a fixed page through the system's default
 * handler.
 */
using System.Diagnostics;
using GalaSoft.MvvmLight;
using GalaSoft.MvvmLight.Command;
using Mitero.Localization;
using Mitero.Wpf.Messages;

namespace Mitero.Wpf.ViewModels.WhatsNew
{
    /// <summary>
    /// The update dialog: it opens in one mode (e.g. checking for updates) and follows the
    /// update service through WhatsNewDialogUpdateMessage.
    /// </summary>
    public class WhatsNewViewModel : ViewModelBase
    {
        private const string ReleaseNotesUrl = "https://docs.vendor.example/outlook-addin";

        private WhatsNewDialogMode dialogMode;

        public WhatsNewViewModel(WhatsNewDialogMode dialogMode)
        {
            DialogMode = dialogMode;
            // OK stays disabled while the check runs, so the dialog cannot be confirmed until the
            // mode moves on.
            OkCommand = new RelayCommand(ExecuteOkCommand, () => !IsBusy);
            ReleaseNotesCommand = new RelayCommand(() => Process.Start(ReleaseNotesUrl));
        }

        public string TitleText => $"{Localized.PluginName} v{Globals.Version}";

        public WhatsNewDialogMode DialogMode
        {
            get => dialogMode;
            set
            {
                Set(ref dialogMode, value);
                RaisePropertyChanged(nameof(IsBusy));
                RaisePropertyChanged(nameof(MessageText));
                // The null check is needed because the constructor sets DialogMode before
                // OkCommand exists.
                OkCommand?.RaiseCanExecuteChanged();
            }
        }

        /// <summary>
        /// True while the check runs; the dialog cannot be confirmed then.
        /// </summary>
        public bool IsBusy => DialogMode == WhatsNewDialogMode.CheckingForUpdates;

        public string MessageText
        {
            get
            {
                switch (DialogMode)
                {
                    case WhatsNewDialogMode.CheckingForUpdates:
                        return "Checking for updates...";
                    case WhatsNewDialogMode.UpdateAvailable:
                        return "An update was installed. It takes effect when Outlook restarts.";
                    case WhatsNewDialogMode.UpdateFailed:
                        return "The update could not be installed. Please try again later.";
                    case WhatsNewDialogMode.NoUpdateFound:
                        return "You are using the latest version.";
                    case WhatsNewDialogMode.UpdateInstalled:
                    case WhatsNewDialogMode.AutoUpdate:
                    // UpdateInstalled, AutoUpdate and any mode not listed all show the version
                    // message.
                    default:
                        return $"{Localized.PluginName} was updated to version {Globals.Version}.";
                }
            }
        }

        public RelayCommand OkCommand { get; }

        public RelayCommand ReleaseNotesCommand { get; }

        private void ExecuteOkCommand()
        {
            // Closing goes through the messenger with this view model as the token, so the view
            // model holds no reference to a window.
            Messenger.Current.Send(new DialogCloseMessage(), this);
        }
    }
}
