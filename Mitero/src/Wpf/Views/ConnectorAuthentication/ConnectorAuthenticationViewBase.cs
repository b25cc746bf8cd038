using System;
using System.Windows.Controls;

namespace Mitero.Wpf.Views.ConnectorAuthentication
{
    /// <summary>
    /// Base of the connector sign-in views; the host learns through Completed when the view ends
    /// the sign-in itself (a finished web form, or the user giving up).
    /// </summary>
    public abstract class ConnectorAuthenticationViewBase : UserControl
    {
        /// <summary>
        /// True when the user signed in, false when they gave up.
        /// </summary>
        public event EventHandler<bool> Completed;

        protected void OnCompleted(bool success)
        {
            Completed?.Invoke(this, success);
        }
    }
}
