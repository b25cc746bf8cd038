using System;
using System.Windows.Forms;
using System.Windows.Forms.Integration;

namespace Mitero.Wpf.Dialogs
{
    /// <summary>
    /// Puts a WPF view into a host window, sized to the view, and closes host windows from
    /// messages that may arrive on any thread.
    /// </summary>
    internal static class HostedView
    {
        /// <summary>
        /// Adds an ElementHost carrying the view; the window grows or shrinks to the view's size.
        /// </summary>
        public static ElementHost Attach(Form window, System.Windows.UIElement view)
        {
            var elementHost = new ElementHost
            {
                AutoSize = true,
                Location = new System.Drawing.Point(0, 0),
                Child = view
            };

            window.AutoSize = true;
            window.AutoSizeMode = AutoSizeMode.GrowAndShrink;
            window.FormBorderStyle = FormBorderStyle.FixedDialog;
            window.MaximizeBox = false;
            window.MinimizeBox = false;
            window.StartPosition = FormStartPosition.CenterParent;
            window.Controls.Add(elementHost);

            return elementHost;
        }

        /// <summary>
        /// A modal window closes by getting its result; a modeless one is closed.
        /// </summary>
        public static void CloseWith(this Form window, DialogResult result)
        {
            if (window.IsDisposed)
            {
                return;
            }

            if (window.InvokeRequired)
            {
                window.BeginInvoke(new Action(() => window.CloseWith(result)));
                return;
            }

            window.DialogResult = result;
            if (!window.Modal)
            {
                window.Close();
            }
        }
    }
}
