/*
 * Base WinForms host window that takes the localized plugin name and icon and resolves a window
 * manager and logging service from the service locator. On closing, it unregisters itself from the
 * messenger and removes itself from the window manager.
 */
using GalaSoft.MvvmLight.Messaging;
using Mitero.Properties;
using System.ComponentModel;
using System.Windows.Forms;

namespace Mitero.Wpf.Dialogs
{
    public class BaseHostWindow : Form
    {
        protected BaseHostWindow()
        {
            FormClosing += BaseHostWindow_FormClosing;
            Text = Mitero.Localization.Localized.PluginName;
            Icon = Properties.Resources.ShareFileIcon;
            // In the designer the locator is skipped, which leaves both services null.
            if (LicenseManager.UsageMode == LicenseUsageMode.Designtime)
                return;

            WindowManager = ServiceLocator.Current.GetInstance<Mitero.Services.IWindowManager>();
            LoggingService = ServiceLocator.Current.GetInstance<Mitero.Services.ILoggingService>();
        }

        protected readonly Mitero.Services.IWindowManager WindowManager;
        protected readonly Mitero.Services.ILoggingService LoggingService;

        private void BaseHostWindow_FormClosing(object sender, FormClosingEventArgs e)
        {
            Messenger.Current.Unregister(this);
            WindowManager.Remove(this);
        }

        /// <summary>
        /// Because this hides Form.Show with new, a call made through a plain Form reference runs
        /// the base method instead.
        /// </summary>
        public virtual new void Show()
        {
            base.Show();
            Activate();
            // Setting TopMost on and then off lifts the window above the others without leaving it
            // always on top.
            TopMost = true;
            TopMost = false;
            Focus();
        }
    }
}
