/*
 * Dialog that edits the share-latest-version Outlook setting. It takes a copy of the setting at
 * construction, and the checkbox property stores the result of Set back into that copy.
 * SaveCommand writes the copy back, persists the Outlook settings and sends a DialogCloseMessage.
 */
using Mitero.Services;
using Mitero.Settings;
using GalaSoft.MvvmLight;
using GalaSoft.MvvmLight.Command;
using Mitero.Wpf.Messages;

namespace Mitero.Wpf.ViewModels.ShareLatestInfo
{
    public class ShareLatestInfoViewModel : ViewModelBase
    {
        private readonly ISettingsProvider settingsProvider;

        protected Setting<Boxed<bool>> ShareLatestVersion { get; set; }

        public RelayCommand SaveCommand { get; }

        public ShareLatestInfoViewModel()
        {
            // The can-execute check always returns true, so the save button is never disabled.
            this.SaveCommand = new RelayCommand(this.ExecuteSaveCommand, this.CanExecuteSaveCommand);

            this.settingsProvider = Ioc.ServiceLocator.GetInstance<ISettingsProvider>();
            this.ShareLatestVersion = this.settingsProvider.OutlookSettings.ShareLatestVersion;
        }

        public bool SelectedShareLatestVersion
        {
            get => (bool) this.ShareLatestVersion.Value;
            set
            {
                this.ShareLatestVersion = this.ShareLatestVersion.Set(value);
                this.RaisePropertyChanged(nameof(this.SelectedShareLatestVersion));
            }
        }

        private bool CanExecuteSaveCommand()
        {
            return true;
        }

        private void ExecuteSaveCommand()
        {
            // Persisting comes before the close message, so the setting is saved by the time the
            // dialog is asked to close.
            this.Save();
            Messenger.Current.Send(new DialogCloseMessage(), this);
        }

        private void Save()
        {
            this.settingsProvider.OutlookSettings.ShareLatestVersion = this.ShareLatestVersion;

            this.settingsProvider.OutlookSettings.Save();
        }
    }
}
