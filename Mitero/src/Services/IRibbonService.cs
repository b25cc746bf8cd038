using System.Threading.Tasks;
using Microsoft.Office.Interop.Outlook;
using Mitero.Models;
using Mitero.Services.Analytics;
using Mitero.ShareInfo;
using Mitero.Enums;

namespace Mitero.Services
{
    /// <summary>
    /// Controls the enabled state, text, icons and progress of the add-in's ribbon buttons.
    /// </summary>
    public interface IRibbonService
    {
        /// <summary>
        /// Disable all ribbon buttons in the inline response and inspector windows.
        /// </summary>
        Task DisableAllControls();

        /// <summary>
        /// Enable all ribbon buttons in the inline response and inspector windows.
        /// </summary>
        Task EnableAllControls();

        /// <summary>
        /// Set the ShareFile button states.
        /// </summary>
        void RefreshInspectorRibbonShareControls(MailItem mailItem);

        /// <summary>
        /// Set secure email button text and state.
        /// </summary>
        /// <param name="isEncrypted">True if the Email message is an encrypted email.</param>
        /// <param name="isReply">True if the Email message is a reply to an encrypted email.</param>
        void RefreshInspectorRibbonEeControls(bool isEncrypted, bool isReply = false);

        /// <summary>
        /// Update the progress indicator.
        /// </summary>
        void UpdateUploadProgressIndicator(long bytesDone, long bytesTotal);

        /// <summary>
        /// Set the progress indicator to "Ready to upload"
        /// </summary>
        void ResetUploadProgressIndicator();

        /// <summary>
        /// Set the ShareFile button enabled and pressed states.
        /// </summary>
        void RefreshInlineResponseRibbonControls(MailItem mailItem);

        /// <summary>
        /// Set secure email button text and state.
        /// </summary>
        /// <param name="isEncrypted">True if the Email message is an encrypted email.</param>
        /// <param name="isReply">True if the Email message is a reply to an encrypted email.</param>
        void RefreshInlineResponseRibbonEeControls(bool isEncrypted, bool isReply = false);

        /// <summary>
        /// window is taken as object so that inspector and explorer windows can both be passed.
        /// </summary>
        void SetSendButtonText(object window);
        void ClearSendButtonText(object window);

        void EnableInspectorConvertButton();

        void DisableOptionsButton();

        void EnableOptionsButton();

        void SetOptionsButtonIcon(OptionsButtonState optionsButtonState);
    }
}
