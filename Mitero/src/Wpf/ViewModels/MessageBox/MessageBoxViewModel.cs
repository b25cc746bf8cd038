/*
 * View model behind a custom message box dialog. The Buttons value decides the two button
 * captions, whether the negative button shows, and which MessageBoxResult each button produces.
 * MessageIcon picks one of the pack URI constants for Icon. Each button command stores Result and
 * then sends a MessageBoxCloseMessage carrying it through Messenger.Current. The link commands
 * pass LinkUrl or SecondaryLinkUrl to Process.Start. None of the setters raise change
 * notification, so Buttons, MessageIcon and the texts must be set before the view binds to them.
 */
using System.Windows;
using GalaSoft.MvvmLight;
using GalaSoft.MvvmLight.Command;
using Mitero.Localization;
using Mitero.Wpf.Dialogs.MessageBox;
using Mitero.Wpf.Messages;
using System.Diagnostics;

namespace Mitero.Wpf.ViewModels.MessageBox
{
    public class MessageBoxViewModel : ViewModelBase
    {
        /// <summary>
        /// Connects each of the four commands to its protected handler. The commands take no
        /// CanExecute predicate, so the view can always invoke them.
        /// </summary>
        public MessageBoxViewModel()
        {
            PositiveButtonCommand = new RelayCommand(ExecutePositiveButtonCommand);
            NegativeButtonCommand = new RelayCommand(ExecuteNegativeButtonCommand);
            LinkCommand = new RelayCommand(ExecuteLinkCommand);
            SecondaryLinkCommand = new RelayCommand(ExecuteSecondaryLinkCommand);
        }


        /// <summary>
        /// Defaults to ShareFile, so a dialog that never sets an icon shows the attachment image.
        /// </summary>
        private MessageBoxIconType _messageIcon = MessageBoxIconType.ShareFile;
        public MessageBoxIconType MessageIcon
        {
            get => _messageIcon;
            set => _messageIcon = value;
        }

        public RelayCommand LinkCommand { get; }
        public RelayCommand SecondaryLinkCommand { get; }
        public RelayCommand PositiveButtonCommand { get; }
        public RelayCommand NegativeButtonCommand { get; }

        /// <summary>
        /// Has a private setter and stays at its default value until one of the two button handlers
        /// runs.
        /// </summary>
        public MessageBoxResult Result { get; private set; }
        public MessageBoxButtonType Buttons { get; set; }
        public string MessageHeaderText { get; set; }
        public string MessageText { get; set; }
        public string LinkText { get; set; }
        public string LinkUrl { get; set; }
        public string SecondaryLinkText { get; set; }
        public string SecondaryLinkUrl { get; set; }
        /// <summary>
        /// Hides the negative button for OkOnly and for any Buttons value not listed. Every other
        /// listed type shows it, and MessageOptions then gets the Cancel caption from
        /// NegativeButtonText.
        /// </summary>
        public Visibility NegativeButtonVisibility
        {
            get
            {
                switch (Buttons)
                {
                    case MessageBoxButtonType.OkOnly:
                        return Visibility.Collapsed;

                    case MessageBoxButtonType.OkCancel:
                    case MessageBoxButtonType.YesNo:
                    case MessageBoxButtonType.SaveCancel:
                    case MessageBoxButtonType.MessageOptions:
                    case MessageBoxButtonType.RetryCancel:
                    case MessageBoxButtonType.RevokeCancel:
                        return Visibility.Visible;

                    default:
                        return Visibility.Collapsed;
                }
            }
        }

        /// <summary>
        /// Maps MessageIcon to an image path. ShareFile and any unlisted value both fall through to
        /// ShareFileIcon.
        /// </summary>
        public string Icon
        {
            get
            {
                switch (MessageIcon)
                {
                    case MessageBoxIconType.WarningOrange:
                        return WarningOrange;
                    case MessageBoxIconType.WarningGray:
                        return WarningGray;
                    case MessageBoxIconType.WarningRed:
                        return WarningRed;
                    case MessageBoxIconType.ShareFile:
                    default:
                        return ShareFileIcon;
                }
            }
        }


        /// <summary>
        /// Caption for the positive button. For example, RevokeCancel reads RevokeAccessButton here
        /// but produces MessageBoxResult.OK in ExecutePositiveButtonCommand, so caption and result
        /// are chosen separately.
        /// </summary>
        public string PositiveButtonText
        {
            get
            {
                switch (Buttons)
                {
                    case MessageBoxButtonType.SaveCancel:
                        return Localized.Save;
                    case MessageBoxButtonType.YesNo:
                        return Localized.Yes;
                    case MessageBoxButtonType.MessageOptions:
                        return Localized.EditMessageOptionsAction;
                    case MessageBoxButtonType.RetryCancel:
                        return Localized.Retry;
                    case MessageBoxButtonType.RevokeCancel:
                        return Localized.RevokeAccessButton;
                    case MessageBoxButtonType.OkOnly:
                    case MessageBoxButtonType.OkCancel:
                    default:
                        return Localized.OK;
                }
            }
        }

        /// <summary>
        /// Every type except YesNo falls to Cancel, including MessageOptions and OkOnly, whose
        /// button is collapsed anyway.
        /// </summary>
        public string NegativeButtonText
        {
            get
            {
                switch (Buttons)
                {
                    case MessageBoxButtonType.YesNo:
                        return Localized.No;
                    case MessageBoxButtonType.OkCancel:
                    case MessageBoxButtonType.SaveCancel:
                    case MessageBoxButtonType.RetryCancel:
                    case MessageBoxButtonType.RevokeCancel:
                    default:
                        return Localized.Cancel;
                }
            }
        }

        /// <summary>
        /// Pack URIs into the Mitero assembly's resources; each image must be built as a Resource
        /// at this path or the icon stays blank.
        /// </summary>
        public const string WarningOrange = "/Mitero;component/Wpf/Assets/Images/warning-orange.png";
        public const string WarningGray = "/Mitero;component/Wpf/Assets/Images/warning-gray.png";
        public const string WarningRed = "/Mitero;component/Wpf/Assets/Images/warning-red.png";
        public const string ShareFileIcon = "/Mitero;component/Wpf/Assets/Images/icon_sfattachments.png";

        /// <summary>
        /// Passes LinkUrl straight to Process.Start. An empty or missing LinkUrl reaches
        /// Process.Start unchanged.
        /// </summary>
        protected void ExecuteLinkCommand()
        {

            Process.Start(new ProcessStartInfo(LinkUrl));
        }

        /// <summary>
        /// Same as ExecuteLinkCommand, but uses SecondaryLinkUrl.
        /// </summary>
        protected void ExecuteSecondaryLinkCommand()
        {

            Process.Start(new ProcessStartInfo(SecondaryLinkUrl));
        }

        /// <summary>
        /// Converts the negative button press into a result. OkOnly gives None, YesNo gives No, and
        /// every other type gives Cancel, including RevokeCancel and MessageOptions through the
        /// default branch.
        /// </summary>
        protected void ExecuteNegativeButtonCommand()
        {
            switch (Buttons)
            {
                case MessageBoxButtonType.OkOnly:
                    Result = MessageBoxResult.None;
                    break;

                case MessageBoxButtonType.OkCancel:
                case MessageBoxButtonType.SaveCancel:
                case MessageBoxButtonType.RetryCancel:
                    Result = MessageBoxResult.Cancel;
                    break;

                case MessageBoxButtonType.YesNo:
                    Result = MessageBoxResult.No;
                    break;

                default:
                    Result = MessageBoxResult.Cancel;
                    break;
            }

            // Result is assigned before the send, so a listener that reads the view model's Result
            // sees the same value the message carries.
            Messenger.Current.Send(
                new MessageBoxCloseMessage(Result),
                this);
        }

        /// <summary>
        /// YesNo gives Yes. Every other type gives OK, including RevokeCancel through the default
        /// branch, so callers cannot tell a revoke apart from a plain OK by the result alone.
        /// </summary>
        protected void ExecutePositiveButtonCommand()
        {
            switch (Buttons)
            {
                case MessageBoxButtonType.OkOnly:
                case MessageBoxButtonType.OkCancel:
                case MessageBoxButtonType.SaveCancel:
                case MessageBoxButtonType.MessageOptions:
                case MessageBoxButtonType.RetryCancel:
                    Result = MessageBoxResult.OK;
                    break;

                case MessageBoxButtonType.YesNo:
                    Result = MessageBoxResult.Yes;
                    break;

                default:
                    Result = MessageBoxResult.OK;
                    break;
            }

            // Closes the dialog the same way as the negative path, passing this view model along
            // with the message.
            Messenger.Current.Send(
                new MessageBoxCloseMessage(Result),
                this);
        }
    }
}
