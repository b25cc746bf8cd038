/*
 * Holds the type, text and title of a simple modal message and closes it through the messenger
 * when OK is pressed.
 */
using GalaSoft.MvvmLight;
using GalaSoft.MvvmLight.Command;
using GalaSoft.MvvmLight.Messaging;
using Mitero.Localization;
using Mitero.Wpf.Enumerations;
using Mitero.Wpf.Messages;

namespace Mitero.Wpf.ViewModels.Modal
{
    public class ModalViewModel : ViewModelBase
    {
        public ModalViewModel(ModalType modalType, string message, string titleText)
        {
            OkCommand = new RelayCommand(ExecuteOkCommand);
            ModalType = modalType;
            MessageText = message;
            // ModalType is assigned first because GetDefaultTitleText reads it; a null title falls
            // back to the default for that type.
            TitleText = titleText ?? GetDefaultTitleText();
        }

        public ModalType ModalType { get; }

        public string MessageText { get; }

        public string TitleText { get; }

        public RelayCommand OkCommand { get; }

        private void ExecuteOkCommand()
        {
            // Sent with this instance as token, so only a listener registered for this dialog's
            // token closes.
            Messenger.Current.Send(new DialogCloseMessage(), this);
        }

        private string GetDefaultTitleText()
        {
            switch (ModalType)
            {
                case ModalType.Info:
                    return Localization.Localized.Information;
                case ModalType.Success:
                    return Localization.Localized.Success;
                case ModalType.Warning:
                    return Localization.Localized.Warning;
                // The default label sits with Error, so any value outside the listed cases gets
                // the error title.
                default:
                case ModalType.Error:
                    return Localization.Localized.ErrorTitle;
            }
        }
    }
}
