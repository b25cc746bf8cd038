/*
 * Maps plugin state (login, account settings, encryption choice, upload progress and storage
 * enforcement) onto the Outlook ribbon, command bar and context menu controls exposed by an
 * IRibbonControls object. Most public methods compute their values on the calling thread and then
 * queue the control writes through the delayed action service. Only DisableAllControls and
 * EnableAllControls await that queued work; the other methods do not wait for it. The constructor
 * subscribes to login events so the options button is disabled from the start of a login until it
 * finishes. The Send button caption swap bypasses the ribbon objects entirely and rewrites native
 * child window text with WM_SETTEXT.
 */
using System;
using System.Diagnostics;
using System.Text;
using System.Threading.Tasks;
using AddinExpress.MSO;
using AddinExpress.OL;
using Mitero.Enums;
using Mitero.Extensions;
using Mitero.Helpers;
using Mitero.Localization;
using Mitero.Mail;
using Mitero.Properties;
using Mitero.ShareInfo;
using Mitero.Utility;
using Outlook = Microsoft.Office.Interop.Outlook;

namespace Mitero.Services
{
    /// <summary>
    /// Provides methods to modify UI/State of the. UI elements that the user interacts
    /// with to control features of the plugin. 
    /// </summary>
    /// <remarks>
    /// Maintains direct connection to the UI components themselves, through a <see cref="IRibbonControls"/> object.
    /// </remarks>
    public class RibbonService : IRibbonService
    {
        #region Fields
        /// <summary>
        /// Holds every ribbon, command bar and context menu control this service changes; no method
        /// here checks it or its members for null.
        /// </summary>
        private readonly IRibbonControls _ribbonControls;
        private readonly ILoggingService _loggingService;
        private readonly ISettingsProvider _settingsProvider;
        private readonly IDelayedActionService _delayedActionService;
        private readonly IVersionService _versionService;
        private readonly IAccountStorageEnforcementService _accountStorageEnforcementService;
        /// <summary>
        /// Used only in the Send button error message; the other log calls in this class spell the
        /// same prefix out literally.
        /// </summary>
        private const string LogPrefix = "[RibbonService]";

        /// <summary>
        /// The caption value of the plugins Send button intercept.
        /// </summary>
        /// <remarks>
        /// This is the caption value of the 'Send' button in the Outlook window.
        /// The value is static, not dynamically generated based on localization,
        /// so it must be hardcoded.
        /// </remarks>
        private const string SendButtonCaption = "&Send";

        /// <summary>
        /// The caption value of the plugins Send intercept button.
        /// </summary>
        /// <remarks>
        /// This is the caption value of the 'Send' button in the Outlook window, when the
        /// plugin is configured to override the send button. This menu item is a single, ribbon UI element that
        /// processes all sends from Outlook. All actions (encrypt, attach, embed, workflows) will only be
        /// actionable through this button
        /// The value is static, not dynamically generated based on localization,
        /// so it must be hardcoded.
        /// </remarks>
        private const string SendSecureButtonCaption = "&Send Secure";

        /// <summary>
        /// Win32 message id that FindAndSetSendButtonText sends to replace a child window's text.
        /// </summary>
        private const uint WM_SETTEXT = 0x000C;
        #endregion

        #region Constructors

        /// <summary>
        /// Universal constructor for all environment implementations of the <see cref="IRibbonService"/>.
        /// </summary>
        public RibbonService(IRibbonControls ribbonControls
            , ILoggingService loggingService
            , ISettingsProvider settingsProvider
            , IDelayedActionService delayedActionService
            , IVersionService versionService
            , IAccountStorageEnforcementService accountStorageEnforcementService)
        {
            _ribbonControls = ribbonControls;
            _loggingService = loggingService;
            _settingsProvider = settingsProvider;
            _delayedActionService = delayedActionService;
            this._versionService = versionService;
            this._accountStorageEnforcementService = accountStorageEnforcementService;

            // The login service comes from the service locator rather than the constructor, so
            // ServiceLocator.Current must already be able to resolve ILoginService when this class
            // is built.
            var loginService = ServiceLocator.Current.GetInstance<ILoginService>();
            // From these two subscriptions on, every login toggles the options button through the
            // handlers below.
            loginService.LoginStarted += LoginService_LoginStarted;
            loginService.LoginFinished += LoginService_LoginFinished;
        }
        #endregion

        #region Event Handlers

        private void LoginService_LoginStarted(object sender, EventArgs e)
        {
            // The options buttons stay disabled from LoginStarted until LoginFinished arrives.
            DisableOptionsButton();
        }

        private void LoginService_LoginFinished(object sender, LoginFinishedEventArgs e)
        {
            // The finished event's arguments are not inspected, so the button is re-enabled
            // whatever the outcome of the login.
            EnableOptionsButton();
        }

        #endregion

        #region RibbonService method implementations

        /// <summary>
        /// Awaits the queued work, so a caller that awaits this method sees every control disabled
        /// before its next step runs. Each control in the four share and encrypt groups is disabled
        /// and given the plugin-disabled screen tip. The options button stays usable but shows the
        /// disabled logo and the log-in caption.
        /// </summary>
        public async Task DisableAllControls()
        {
            await _delayedActionService.ExecuteAsync(() =>
            {
                _loggingService.Info("[RibbonService] Disabling all controls");
                // Iterates the group's ribbon child controls; a control added to a group is
                // covered here without further changes.
                foreach (IADXRibbonComponent control in _ribbonControls.ExplorerRibbonShareGroup.AsRibbon.Controls)
                {
                    control.Enabled = false;
                    control.ScreenTip = Localized.PluginIsDisabled;
                }

                foreach (IADXRibbonComponent control in _ribbonControls.ExplorerRibbonEncryptGroup.AsRibbon.Controls)
                {
                    control.Enabled = false;
                    control.ScreenTip = Localized.PluginIsDisabled;
                }

                foreach (IADXRibbonComponent control in _ribbonControls.InspectorRibbonShareGroup.AsRibbon.Controls)
                {
                    control.Enabled = false;
                    control.ScreenTip = Localized.PluginIsDisabled;
                }

                foreach (IADXRibbonComponent control in _ribbonControls.InspectorRibbonEncryptGroup.AsRibbon.Controls)
                {
                    control.Enabled = false;
                    control.ScreenTip = Localized.PluginIsDisabled;
                }

                // Disable items that are visible even when not logged in
                _ribbonControls.ExplorerRibbonEncryptGroup.Visible = false;
                _ribbonControls.InspectorRibbonEncryptGroup.Visible = false;
                _ribbonControls.ExplorerRibbonOptionsButton.Glyph = Resources.sflogo3_disabled;
                _ribbonControls.ContextMenuSaveToSfButton.Enabled = false;

                // Both the command bar and ribbon versions of the options button get the same
                // caption, so either surface reads correctly.
                _ribbonControls.ExplorerCommandBarOptionsButton.Caption = Localized.Log_In;
                _ribbonControls.ExplorerRibbonOptionsButton.Caption = Localized.Log_In;
            });
        }

        /// <summary>
        /// Mirrors DisableAllControls, clearing every screen tip to an empty string. Both encrypt
        /// groups are shown unconditionally here; the encryption refresh methods can hide them
        /// again afterwards.
        /// </summary>
        public async Task EnableAllControls()
        {
            await _delayedActionService.ExecuteAsync(() =>
            {
                _loggingService.Info("[RibbonService] Enabling all controls");
                foreach (IADXRibbonComponent control in _ribbonControls.ExplorerRibbonShareGroup.AsRibbon.Controls)
                {
                    control.Enabled = true;
                    control.ScreenTip = string.Empty;
                }

                foreach (IADXRibbonComponent control in _ribbonControls.ExplorerRibbonEncryptGroup.AsRibbon.Controls)
                {
                    control.Enabled = true;
                    control.ScreenTip = string.Empty;
                }

                foreach (IADXRibbonComponent control in _ribbonControls.InspectorRibbonShareGroup.AsRibbon.Controls)
                {
                    control.Enabled = true;
                    control.ScreenTip = string.Empty;
                }

                foreach (IADXRibbonComponent control in _ribbonControls.InspectorRibbonEncryptGroup.AsRibbon.Controls)
                {
                    control.Enabled = true;
                    control.ScreenTip = string.Empty;
                }

                _ribbonControls.ExplorerRibbonEncryptGroup.Visible = true;
                _ribbonControls.InspectorRibbonEncryptGroup.Visible = true;
                // Restores the normal logo that DisableAllControls replaced with the disabled
                // glyph.
                _ribbonControls.ExplorerRibbonOptionsButton.Glyph = Resources.sflogo3;
                _ribbonControls.ContextMenuSaveToSfButton.Enabled = true;

                _ribbonControls.ExplorerCommandBarOptionsButton.Caption = Localized.RibbonPluginOptions;
                _ribbonControls.ExplorerRibbonOptionsButton.Caption = Localized.RibbonPluginOptions;
            });
        }

        /// <summary>
        /// Reads everything from the mail item before queuing, so the queued action never touches
        /// mailItem itself. Example: CanUseFileBox null becomes false, so the convert button stays
        /// disabled even with three valid attachments.
        /// </summary>
        public void RefreshInspectorRibbonShareControls(Outlook.MailItem mailItem)
        {
            SendShareInfo sendShareInfo = mailItem.GetSendShareInfo(false);
            bool enableConvertButton = _settingsProvider.ShareFileSettings.User.CanUseFileBox.GetValueOrDefault() &&
                                       mailItem.ValidAttachmentCount() > 0;
            // The share options dialog launcher is enabled only when GetSendShareInfo returns
            // share info for this item.
            bool enableOptionsButton = sendShareInfo != null;

            _delayedActionService.ExecuteAsync(() =>
            {
                _ribbonControls.InspectorRibbonShareOptionsDialogLauncher.Enabled = enableOptionsButton;

                // Read when the queued action runs, not when the method is called, so a settings
                // change in between is picked up.
                var workflowsEnabled = _settingsProvider.ShareFileSettings.WorkflowsEnabled;
                // With workflows on, the request, attach and workflow controls are made regular
                // size and the workflow button is shown; with workflows off, they are large and
                // the workflow button is hidden.
                _ribbonControls.InspectorRibbonRequestSplitButton.Size = workflowsEnabled
                    ? ADXRibbonXControlSize.adxRibbonXControlSizeRegular
                    : ADXRibbonXControlSize.adxRibbonXControlSizeLarge;
                _ribbonControls.InspectorRibbonAttachMenu.Size = workflowsEnabled
                    ? ADXRibbonXControlSize.adxRibbonXControlSizeRegular
                    : ADXRibbonXControlSize.adxRibbonXControlSizeLarge;
                _ribbonControls.InspectorRibbonWorkflowButton.Size = workflowsEnabled
                    ? ADXRibbonXControlSize.adxRibbonXControlSizeRegular
                    : ADXRibbonXControlSize.adxRibbonXControlSizeLarge;
                _ribbonControls.InspectorRibbonWorkflowButton.Visible = workflowsEnabled;

                // Under storage enforcement, four buttons are disabled and given the storage
                // warning tips, and the early return skips the convert button update below. On the
                // other path only the convert button's Enabled is written, so the other three
                // buttons and their tips keep whatever state they already had.
                if (_accountStorageEnforcementService.IsAccountStorageEnforcement)
                {
                    _ribbonControls.InspectorRibbonRequestSplitButton.Enabled = false;
                    _ribbonControls.InspectorRibbonRequestSplitButton.ScreenTip = Localized.StorageWarning;
                    _ribbonControls.InspectorRibbonRequestSplitButton.SuperTip =
                        Localized.StorageEnforcementWarning;

                    _ribbonControls.InspectorRibbonFromDiskSplitButton.Enabled = false;
                    _ribbonControls.InspectorRibbonFromDiskSplitButton.ScreenTip = Localized.StorageWarning;
                    _ribbonControls.InspectorRibbonFromDiskSplitButton.SuperTip =
                        Localized.StorageEnforcementWarning;

                    _ribbonControls.InspectorRibbonConvertButton.Enabled = false;
                    _ribbonControls.InspectorRibbonConvertButton.ScreenTip = Localized.StorageWarning;
                    _ribbonControls.InspectorRibbonConvertButton.SuperTip =
                        Localized.StorageEnforcementWarning;

                    _ribbonControls.InspectorRibbonWorkflowButton.Enabled = false;
                    _ribbonControls.InspectorRibbonWorkflowButton.ScreenTip = Localized.StorageWarning;
                    _ribbonControls.InspectorRibbonWorkflowButton.SuperTip =
                        Localized.StorageEnforcementWarning;
                    return;
                }

                _ribbonControls.InspectorRibbonConvertButton.Enabled = enableConvertButton;
            });
        }

        /// <summary>
        /// Starts from a hidden, unpressed state with the not-encrypted glyph. It switches to the
        /// visible state only when the account enables encrypted email and a user is logged in.
        /// Example: isEncrypted true and isReply true with the feature on gives a visible, pressed
        /// button with the encrypted glyph, but advanced options disabled.
        /// </summary>
        public void RefreshInspectorRibbonEeControls(bool isEncrypted, bool isReply = false)
        {
            bool visible = false;
            bool pressed = false;
            System.Drawing.Bitmap image = Resources.encrypt_no;
            bool advEnabled = false;
            // Caption and super tip follow isEncrypted even when the group ends up hidden.
            string caption = isEncrypted ? Localized.RibbonEncryptionOn : Localized.RibbonEncryptionOff;
            string superTip = isEncrypted
                ? Localized.RibbonEncryptionButtonSuperTipOn
                : Localized.RibbonEncryptionButtonSuperTipOff;

            if (_settingsProvider.ShareFileSettings.Account.Preferences
                    .EnableEncryptedEmailForOutlookPlugin.GetValueOrDefault() && ServiceLocator.Current.GetInstance<ILoginService>().LoggedIn)
            {
                visible = true;
                pressed = isEncrypted;
                if (isEncrypted)
                {
                    image = Resources.encrypt_yes;
                }

                // Replies never get the advanced encryption options.
                advEnabled = !isReply;
            }

            _delayedActionService.ExecuteAsync(() =>
            {
                _ribbonControls.InspectorRibbonEncryptGroup.Visible = visible;

                _ribbonControls.InspectorRibbonEncryptSplitButton.Glyph = image;
                _ribbonControls.InspectorRibbonEncryptSplitButton.Pressed = pressed;
                _ribbonControls.InspectorRibbonEncryptSplitButton.Caption = caption;
                _ribbonControls.InspectorRibbonEncryptSplitButton.ScreenTip = Localized.RibbonEncryptionButtonScreenTip;
                // The dialog launcher needs both a pressed button and a non-reply message.
                _ribbonControls.InspectorRibbonEncryptDialogLauncher.Enabled = pressed && advEnabled;

                // Under enforcement the split button is disabled with warning tips and the return
                // skips the two lines below. The advanced button keeps its previous Enabled value,
                // and the on/off super tip is not applied.
                if (_accountStorageEnforcementService.IsAccountStorageEnforcement)
                {
                    _ribbonControls.InspectorRibbonEncryptSplitButton.Enabled = false;
                    _ribbonControls.InspectorRibbonEncryptSplitButton.ScreenTip = Localized.StorageWarning;
                    _ribbonControls.InspectorRibbonEncryptSplitButton.SuperTip =
                        Localized.StorageEnforcementWarning;
                    return;
                }

                _ribbonControls.InspectorRibbonEncryptAdvancedButton.Enabled = advEnabled;
                _ribbonControls.InspectorRibbonEncryptSplitButton.SuperTip = superTip;
            });
        }

        /// <summary>
        /// The percentage is computed inside the queued action and written to both options button
        /// captions. Example: 512 of 2048 bytes gives 25.0, shown as "25%".
        /// </summary>
        public void UpdateUploadProgressIndicator(long bytesDone, long bytesTotal)
        {
            _delayedActionService.ExecuteAsync(() =>
            {
                try
                {
                    // Multiplying by 100.00 first turns the long arithmetic into double, so there
                    // is no integer division. With bytesTotal 0, a positive bytesDone yields
                    // Infinity and is clamped to 100 below, while 0 of 0 yields NaN.
                    var progress = 100.00 * bytesDone / bytesTotal;
                    if (progress > 100)
                    {
                        progress = 100;
                    }
                    else if (progress < 0)
                    {
                        progress = 0;
                    }

                    // NaN fails both comparisons above, so it is caught here and shown as 0%.
                    if (double.IsNaN(progress))
                    {
                        progress = 0;
                    }

                    // The format rounds to a whole number, so 99.6 shows as "100%".
                    var newCaption = progress.ToString("#0.") + "%";

                    _ribbonControls.ExplorerRibbonOptionsButton.Caption = newCaption;
                    _ribbonControls.ExplorerCommandBarOptionsButton.Caption = newCaption;
                }
                catch (Exception ex)
                {
                    // Failures are logged at debug level only and not rethrown.
                    _loggingService.Debug(ex, "[RibbonService] Unable to update upload progress indicator.");
                }
            });
        }

        /// <summary>
        /// Puts back the normal options caption after an upload.
        /// </summary>
        public void ResetUploadProgressIndicator()
        {
            _delayedActionService.ExecuteAsync(() =>
            {
                try
                {
                    _ribbonControls.ExplorerCommandBarOptionsButton.Caption = Localized.RibbonPluginOptions;
                    _ribbonControls.ExplorerRibbonOptionsButton.Caption = Localized.RibbonPluginOptions;

                    // Force UI to update
                    if (_versionService.OutlookVersion > OutlookVersion.Outlook2010)
                    {
                        // Outlook versions after 2010 toggle the ribbon button; older versions
                        // toggle the command bar button.
                        _ribbonControls.ExplorerRibbonOptionsButton.Visible = false;
                        _ribbonControls.ExplorerRibbonOptionsButton.Visible = true;
                    }
                    else
                    {
                        _ribbonControls.ExplorerCommandBarOptionsButton.Visible = false;
                        _ribbonControls.ExplorerCommandBarOptionsButton.Visible = true;
                    }
                }
                catch (Exception ex)
                {
                    _loggingService.Debug(ex, "[RibbonService] Unable to reset upload progress indicator.");
                }
            });
        }

        /// <summary>
        /// Does the same work as RefreshInspectorRibbonShareControls, but for the explorer ribbon
        /// used by inline responses. It applies the convert state first and has no storage
        /// enforcement branch.
        /// </summary>
        public void RefreshInlineResponseRibbonControls(Outlook.MailItem mailItem)
        {
            SendShareInfo sendShareInfo = mailItem.GetSendShareInfo(false);
            bool enableConvertButton = _settingsProvider.ShareFileSettings.User.CanUseFileBox.GetValueOrDefault() &&
                                       mailItem.ValidAttachmentCount() > 0;
            bool enableOptionsButton = sendShareInfo != null;

            _delayedActionService.ExecuteAsync(() =>
            {
                _ribbonControls.ExplorerRibbonConvertButton.Enabled = enableConvertButton;

                _ribbonControls.ExplorerRibbonShareOptionsDialogLauncher.Enabled = enableOptionsButton;

                var workflowsEnabled = _settingsProvider.ShareFileSettings.WorkflowsEnabled;
                _ribbonControls.ExplorerRibbonRequestSplitButton.Size = workflowsEnabled
                    ? ADXRibbonXControlSize.adxRibbonXControlSizeRegular
                    : ADXRibbonXControlSize.adxRibbonXControlSizeLarge;
                _ribbonControls.ExplorerRibbonAttachMenu.Size = workflowsEnabled
                    ? ADXRibbonXControlSize.adxRibbonXControlSizeRegular
                    : ADXRibbonXControlSize.adxRibbonXControlSizeLarge;
                _ribbonControls.ExplorerRibbonWorkflowButton.Size = workflowsEnabled
                    ? ADXRibbonXControlSize.adxRibbonXControlSizeRegular
                    : ADXRibbonXControlSize.adxRibbonXControlSizeLarge;
                _ribbonControls.ExplorerRibbonWorkflowButton.Visible = workflowsEnabled;
            });
        }

        /// <summary>
        /// Uses the same visibility rules as RefreshInspectorRibbonEeControls, applied to the
        /// explorer ribbon's encrypt controls. With no enforcement check here, the advanced button
        /// and the on/off super tip are always written.
        /// </summary>
        public void RefreshInlineResponseRibbonEeControls(bool isEncrypted, bool isReply = false)
        {
            bool visible = false;
            bool pressed = false;
            System.Drawing.Bitmap image = Resources.encrypt_no;
            bool advEnabled = false;
            string caption = isEncrypted ? Localized.RibbonEncryptionOn : Localized.RibbonEncryptionOff;
            string superTip = isEncrypted
                ? Localized.RibbonEncryptionButtonSuperTipOn
                : Localized.RibbonEncryptionButtonSuperTipOff;

            if (_settingsProvider.ShareFileSettings.Account.Preferences
                    .EnableEncryptedEmailForOutlookPlugin.GetValueOrDefault() && ServiceLocator.Current.GetInstance<ILoginService>().LoggedIn)
            {
                visible = true;
                pressed = isEncrypted;
                if (isEncrypted)
                {
                    image = Resources.encrypt_yes;
                }

                advEnabled = !isReply;
            }

            _delayedActionService.ExecuteAsync(() =>
            {
                _ribbonControls.ExplorerRibbonEncryptGroup.Visible = visible;

                _ribbonControls.ExplorerRibbonEncryptSplitButton.Glyph = image;
                _ribbonControls.ExplorerRibbonEncryptSplitButton.Pressed = pressed;
                _ribbonControls.ExplorerRibbonEncryptSplitButton.Caption = caption;
                _ribbonControls.ExplorerRibbonEncryptSplitButton.ScreenTip =
                    Localized.RibbonEncryptionButtonScreenTip;
                _ribbonControls.ExplorerRibbonEncryptSplitButton.SuperTip = superTip;
                _ribbonControls.ExplorerRibbonEncryptAdvancedButton.Enabled = advEnabled;
                _ribbonControls.ExplorerRibbonEncryptDialogLauncher.Enabled = pressed && advEnabled;
            });
        }

        /// <summary>
        /// A null window throws before any native call is made.
        /// </summary>
        public void SetSendButtonText(object window)
        {
            if (window == null)
            {
                throw new ArgumentNullException("window");
            }

            FindAndSetSendButtonText(window);
        }

        public void ClearSendButtonText(object window)
        {
            if (window == null)
            {
                throw new ArgumentNullException("window");
            }

            // Passing restore as true reverses the search, turning "&Send Secure" back into
            // "&Send".
            FindAndSetSendButtonText(window, true);
        }

        /// <summary>
        /// Drills into the Outlook window to change the Send button UI text.
        /// </summary>
        /// <param name="window">The outlook window.</param>
        /// <param name="restore">Whether the text should be restored to the default 'Send' caption or changed
        /// to the intercepted 'Send Secure' caption.</param>
        private void FindAndSetSendButtonText(object window, bool restore = false)
        {
            // The ampersand marks the access key character in the Win32 caption. Because "&Send
            // Secure" itself starts with "&Send", a button already showing the secure caption also
            // matches when not restoring, and is rewritten to the same text.
            var fromText = restore ? SendSecureButtonCaption : SendButtonCaption;
            var toText = restore ? SendButtonCaption : SendSecureButtonCaption;

            try
            {
                // Wraps the Outlook window to get its native handle; a zero handle means there is
                // nothing to search, so the method returns silently.
                var outlookWindow = new OutlookWin32Window(window);
                var hwnd = outlookWindow.Handle;
                if (hwnd == IntPtr.Zero)
                {
                    return;
                }

                // The callback returns false to stop enumeration after the first matching child
                // window, and true to keep looking.
                NativeMethods.EnumChildWindows(hwnd, (int hWnd, int lParam) =>
                {
                    // The buffer is one character longer than the reported text length, to leave
                    // room for the terminating null.
                    var buff = new StringBuilder(NativeMethods.GetWindowTextLength((IntPtr)hWnd) + 1);
                    NativeMethods.GetWindowText((IntPtr)hWnd, buff, buff.Capacity);

                    if (buff.ToString().StartsWith(fromText))
                    {
                        // SendMessage delivers WM_SETTEXT synchronously, replacing the child
                        // window's caption with toText.
                        NativeMethods.SendMessage(new System.Runtime.InteropServices.HandleRef(null, (IntPtr)hWnd), WM_SETTEXT, IntPtr.Zero, toText);
                        return false;
                    }

                    return true;
                }, IntPtr.Zero);
            }
            catch (Exception ex)
            {
                // Errors are logged through the static LoggingHelper rather than the injected
                // logger, and are swallowed, so callers are not told that the caption was left
                // unchanged.
                LoggingHelper.LoggingService.Error(ex, string.Format("{0} Error modifying Send Button text from {1} to {2}", LogPrefix, fromText, toText));
            }
        }

        /// <summary>
        /// Enables the convert button without checking attachments, FileBox permission or storage
        /// enforcement.
        /// </summary>
        public void EnableInspectorConvertButton()
        {
            _delayedActionService.ExecuteAsync(() =>
            {
                _ribbonControls.InspectorRibbonConvertButton.Enabled = true;
            });
        }

        /// <summary>
        /// Also runs from LoginService_LoginStarted; disables both the command bar and ribbon
        /// versions of the button.
        /// </summary>
        public void DisableOptionsButton()
        {
            _delayedActionService.ExecuteAsync(() =>
            {
                _ribbonControls.ExplorerCommandBarOptionsButton.Enabled = false;
                _ribbonControls.ExplorerRibbonOptionsButton.Enabled = false;
            });
        }

        /// <summary>
        /// Also runs from LoginService_LoginFinished.
        /// </summary>
        public void EnableOptionsButton()
        {
            _delayedActionService.ExecuteAsync(() =>
            {
                _ribbonControls.ExplorerCommandBarOptionsButton.Enabled = true;
                _ribbonControls.ExplorerRibbonOptionsButton.Enabled = true;
            });
        }

        /// <summary>
        /// Only the ribbon button's glyph changes; the command bar button is left alone, and any
        /// state other than Normal or Info leaves the current glyph in place.
        /// </summary>
        public void SetOptionsButtonIcon(OptionsButtonState optionsButtonState)
        {
            _delayedActionService.ExecuteAsync(() =>
            {
                switch (optionsButtonState)
                {
                    case OptionsButtonState.Normal:
                        _ribbonControls.ExplorerRibbonOptionsButton.Glyph = Resources.sflogo3;
                        break;
                    case OptionsButtonState.Info:
                        _ribbonControls.ExplorerRibbonOptionsButton.Glyph = Resources.cflogo_updateinstalled;
                        break;
                    default:
                        break;
                }
            });
        }
        #endregion
    }
}
