using System.Windows;
using System.Windows.Controls;
using System.Windows.Forms.Integration;
using Mitero.Wpf.Messages;
using Mitero.Wpf.ViewModels.MessageBox;
using Mitero.Wpf.Views.MessageBox;
using DialogResult = System.Windows.Forms.DialogResult;

namespace Mitero.Wpf.Dialogs.MessageBox
{
    /// <summary>
    /// Shows a MessageBoxView (or another view given through View) for the view model; a button
    /// press closes it with the matching result.
    /// </summary>
    public class MessageBoxHost : BaseHostWindow
    {
        private readonly ElementHost elementHost;
        private UserControl view;

        public MessageBoxHost(MessageBoxViewModel viewModel)
        {
            ViewModel = viewModel;
            view = new MessageBoxView(viewModel);
            elementHost = HostedView.Attach(this, view);

            // The view model sends its close message with itself as the token.
            Messenger.Current.Register<MessageBoxCloseMessage>(this, viewModel, OnMessageBoxClose);
        }

        public MessageBoxViewModel ViewModel { get; }

        /// <summary>
        /// The view shown; replacing it keeps the view model and its close message.
        /// </summary>
        public UserControl View
        {
            get => view;
            set
            {
                view = value;
                elementHost.Child = value;
            }
        }

        private void OnMessageBoxClose(MessageBoxCloseMessage message)
        {
            this.CloseWith(ToDialogResult(message.MessageBoxResult));
        }

        private static DialogResult ToDialogResult(MessageBoxResult result)
        {
            switch (result)
            {
                case MessageBoxResult.OK:
                    return DialogResult.OK;
                case MessageBoxResult.Yes:
                    return DialogResult.Yes;
                case MessageBoxResult.No:
                    return DialogResult.No;
                default:
                    // None would leave a modal window open, so it closes as a cancel.
                    return DialogResult.Cancel;
            }
        }
    }
}
