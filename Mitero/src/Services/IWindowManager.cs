using System;
using System.Collections.Generic;
using System.Windows.Forms;
using ShareFile.Api.Client.Requests;
using Mitero.Auth.Credentials;
using Mitero.Wpf.Dialogs;

namespace Mitero.Services
{
    /// <summary>
    /// Tracks open host windows. Call Remove when a window closes.
    /// </summary>
    public interface IWindowManager
    {
        /// <summary>
        /// Creates, tracks, and displays a new window matching the generic type.
        /// </summary>
        /// <typeparam name="TWindow">The type of window to create. Must inherit from <see cref="BaseHostWindow"/>.</typeparam>
        /// <param name="relativeWindow">The win32 window whose center point will be used when positioning the new window.</param>
        /// <returns>The instance of <see cref="TWindow"/>.</returns>
        TWindow Show<TWindow>(IWin32Window relativeWindow = null) where TWindow : BaseHostWindow, new();

        /// <summary>
        /// Calls the supplied delegate for object instantiation, tracks, and displays a new window.
        /// Used for creating windows with arguments that must be passed to the constructor.
        /// </summary>
        /// <typeparam name="TWindow">The type of window to create. Must inherit from <see cref="BaseHostWindow"/>.</typeparam>
        /// <param name="factory">The parameterless delegate for creating an instance of the generic window type.</param>
        /// <param name="relativeWindow">The win32 window whose center point will be used when positioning the new window.</param>
        /// <returns>The instance of <see cref="TWindow"/>.</returns>
        TWindow Show<TWindow>(Func<TWindow> factory, IWin32Window relativeWindow = null) where TWindow : BaseHostWindow;

        /// <summary>
        /// Calls the supplied delegate for object instantiation, tracks, and displays a new dialog.
        /// Used for creating windows with arguments that must be passed to the constructor.
        /// </summary>
        /// <typeparam name="TWindow">The type of window to create. Must inherit from <see cref="BaseHostWindow"/>.</typeparam>
        /// <param name="factory">The parameterless delegate for creating an instance of the generic window type.</param>
        /// <returns>The instance of <see cref="TWindow"/>.</returns>
        // Used for creating and showing new Dialogs, always creates a new instance so that InitializeComponent and ResourceLoading work better
        TWindow ShowDialog<TWindow>(Func<TWindow> factory, IWin32Window relativeWindow = null) where TWindow : BaseHostWindow;

        /// <summary>
        /// Removes a currently tracked window.
        /// </summary>
        /// <param name="window">The window to be removed.</param>
        void Remove(BaseHostWindow window);

        /// <summary>
        /// Creates and displays an <see cref="InfoModal"/>
        /// </summary>
        DialogResult ShowInfoModal(string message, string title = null, IWin32Window parentWindow = null);

        /// <summary>
        /// Creates and displays a <see cref="SuccessModal"/>
        /// </summary>
        DialogResult ShowSuccessModal(string message, string title = null, IWin32Window parentWindow = null);

        /// <summary>
        /// Creates and displays a <see cref="WarningModal"/>
        /// </summary>
        DialogResult ShowWarningModal(string message, string title = null, IWin32Window parentWindow = null);

        /// <summary>
        /// Creates and displays an <see cref="ErrorModal"/>
        /// </summary>
        DialogResult ShowErrorModal(string message, string title = null, IWin32Window parentWindow = null);

        // Used to show the NTLM and Basic connector auth Hosts
        DialogResult ShowConnectorAuthenticationHost(Uri hostUri, string connectorName, IEnumerable<AuthenticationHeader> authenticationHeaders, out IEnumerable<SfNetworkCredential> credentials);
    }
}
