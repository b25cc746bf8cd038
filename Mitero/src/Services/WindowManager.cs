/*
 * Shows host windows either modeless or modal and records every window it opens in one locked
 * list. Modeless Show looks in that list for a window of the requested type and only builds a new
 * one when none is found. ShowDialog always builds a new window and blocks until it closes; the
 * modal helpers read the result and then dispose the host. New modeless windows are centred over a
 * given window using its native rectangle, and modal ones are centred on their parent or on the
 * screen.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using System.Runtime.InteropServices;
using System.Windows.Forms;
using Mitero.Auth.Credentials;
using Mitero.Wpf.Dialogs;
using Mitero.Wpf.Dialogs.ConnectorAuthentication;
using Mitero.Wpf.Dialogs.Modal;
using Mitero.Wpf.Enumerations;
using Mitero.Wpf.ViewModels.ConnectorAuthentication;
using Mitero.Wpf.Views.ConnectorAuthentication;
using ShareFile.Api.Client.Requests;

namespace Mitero.Services
{
    /// <summary>
    /// Opens host windows and keeps the open ones; a window leaves the list when it closes
    /// (BaseHostWindow calls Remove). Show keeps one window per type: asking again brings the open
    /// one to the front.
    /// </summary>
    public class WindowManager : IWindowManager
    {
        /// <summary>
        /// Holds modal as well as modeless windows, so while a modal window is tracked, Show for
        /// the same type returns it instead of building another.
        /// </summary>
        private readonly List<BaseHostWindow> windows = new List<BaseHostWindow>();
        private readonly object windowsLock = new object();

        /// <summary>
        /// Needs a parameterless constructor; it only wraps the factory overload.
        /// </summary>
        public TWindow Show<TWindow>(IWin32Window relativeWindow = null) where TWindow : BaseHostWindow, new()
        {
            return Show(() => new TWindow(), relativeWindow);
        }

        public TWindow Show<TWindow>(Func<TWindow> factory, IWin32Window relativeWindow = null) where TWindow : BaseHostWindow
        {
            TWindow window;
            // Only the lookup runs under the lock; the factory, placement and Show run outside it.
            lock (windowsLock)
            {
                // OfType also matches subclasses, so the earliest tracked window assignable to
                // TWindow wins.
                window = windows.OfType<TWindow>().FirstOrDefault();
            }

            if (window == null)
            {
                window = factory();
                Track(window);
                // Only a newly built window is placed; a reused window keeps its position.
                CenterOn(window, relativeWindow);
            }

            window.Show();
            return window;
        }

        /// <summary>
        /// Returns only after the window has closed, so the caller can read its results; the caller
        /// owns the returned window and disposes it.
        /// </summary>
        public TWindow ShowDialog<TWindow>(Func<TWindow> factory, IWin32Window relativeWindow = null) where TWindow : BaseHostWindow
        {
            var window = factory();
            Track(window);

            if (relativeWindow != null)
            {
                window.StartPosition = FormStartPosition.CenterParent;
                window.ShowDialog(relativeWindow);
            }
            else
            {
                window.StartPosition = FormStartPosition.CenterScreen;
                window.ShowDialog();
            }

            return window;
        }

        public void Remove(BaseHostWindow window)
        {
            lock (windowsLock)
            {
                windows.Remove(window);
            }
        }

        public DialogResult ShowInfoModal(string message, string title = null, IWin32Window parentWindow = null)
        {
            return ShowModal(ModalType.Info, message, title, parentWindow);
        }

        public DialogResult ShowSuccessModal(string message, string title = null, IWin32Window parentWindow = null)
        {
            return ShowModal(ModalType.Success, message, title, parentWindow);
        }

        public DialogResult ShowWarningModal(string message, string title = null, IWin32Window parentWindow = null)
        {
            return ShowModal(ModalType.Warning, message, title, parentWindow);
        }

        public DialogResult ShowErrorModal(string message, string title = null, IWin32Window parentWindow = null)
        {
            return ShowModal(ModalType.Error, message, title, parentWindow);
        }

        public DialogResult ShowConnectorAuthenticationHost(Uri hostUri, string connectorName, IEnumerable<AuthenticationHeader> authenticationHeaders, out IEnumerable<SfNetworkCredential> credentials)
        {
            var viewModel = new ConnectorAuthenticationViewModel(hostUri, authenticationHeaders, connectorName);
            using (var host = ShowDialog(() => new ConnectorAuthenticationHost(viewModel, new ConnectorViewAuthFactory())))
            {
                // Credentials and DialogResult are read after the dialog has closed and before the
                // using block disposes the host.
                credentials = host.Credentials;
                return host.DialogResult;
            }
        }

        private DialogResult ShowModal(ModalType modalType, string message, string title, IWin32Window parentWindow)
        {
            using (var host = ShowDialog(() => new ModalHost(modalType, message, title), parentWindow))
            {
                return host.DialogResult;
            }
        }

        private void Track(BaseHostWindow window)
        {
            lock (windowsLock)
            {
                windows.Add(window);
            }
        }

        /// <summary>
        /// Places a modeless window over the centre of the given window; without one the window
        /// opens in the middle of the screen.
        /// </summary>
        private static void CenterOn(Form window, IWin32Window relativeWindow)
        {
            // The checks short-circuit, so a null window or a zero handle never reaches the native
            // call.
            if (relativeWindow == null || relativeWindow.Handle == IntPtr.Zero || !TryGetWindowRect(relativeWindow.Handle, out var rect))
            {
                window.StartPosition = FormStartPosition.CenterScreen;
                return;
            }

            var size = window.Size;
            window.StartPosition = FormStartPosition.Manual;
            // Example: a parent rect from 100 to 900 across and a 400-wide window give 100 + (800
            // - 400) / 2 = 300 for X. A window larger than the rect gets a negative offset and
            // overhangs it.
            window.Location = new Point(
                rect.Left + (rect.Right - rect.Left - size.Width) / 2,
                rect.Top + (rect.Bottom - rect.Top - size.Height) / 2);
        }

        private static bool TryGetWindowRect(IntPtr handle, out Rect rect)
        {
            try
            {
                return GetWindowRect(handle, out rect);
            }
            catch (Exception)
            {
                // Without user32 (not on Windows) the window is centred on the screen instead.
                rect = default(Rect);
                return false;
            }
        }

        /// <summary>
        /// Sequential layout gives four ints in the order of the native RECT, so GetWindowRect can
        /// fill the struct directly.
        /// </summary>
        [StructLayout(LayoutKind.Sequential)]
        private struct Rect
        {
            public int Left;
            public int Top;
            public int Right;
            public int Bottom;
        }

        [DllImport("user32.dll", SetLastError = true)]
        [return: MarshalAs(UnmanagedType.Bool)]
        private static extern bool GetWindowRect(IntPtr hWnd, out Rect rect);
    }
}
