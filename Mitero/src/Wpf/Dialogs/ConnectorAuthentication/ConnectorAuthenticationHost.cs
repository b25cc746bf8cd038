/*
 * Hosts the connector sign-in view made by the factory, with the view model as its data context.
 * It closes when the view reports completion or when the view model finishes authenticating.
 */
using System.Collections.Generic;
using System.Linq;
using System.Windows.Forms;
using Mitero.Auth.Credentials;
using Mitero.Wpf.ViewModels.ConnectorAuthentication;
using Mitero.Wpf.Views.ConnectorAuthentication;

namespace Mitero.Wpf.Dialogs.ConnectorAuthentication
{
    /// <summary>
    /// Connector sign-in. ShowDialog gives OK once the user signed in; Credentials then holds what
    /// was typed (empty after a web form sign-in).
    /// </summary>
    public class ConnectorAuthenticationHost : BaseHostWindow
    {
        private readonly ConnectorAuthenticationViewModel viewModel;

        public ConnectorAuthenticationHost(ConnectorAuthenticationViewModel viewModel, IConnectorViewAuthFactory viewFactory)
        {
            this.viewModel = viewModel;
            Text = viewModel.ConnectorName;

            var view = viewFactory.Get();
            view.DataContext = viewModel;
            // The view's success flag decides between OK and Cancel.
            view.Completed += (s, success) => this.CloseWith(success ? DialogResult.OK : DialogResult.Cancel);
            // A finished authentication always closes with OK.
            viewModel.AuthenticationFinished += (s, e) => this.CloseWith(DialogResult.OK);

            HostedView.Attach(this, view);
        }

        /// <summary>
        /// Computed on each read from the current DialogResult. It is empty unless the window
        /// closed with OK and the view model did not require forms sign-in.
        /// </summary>
        public IEnumerable<SfNetworkCredential> Credentials =>
            DialogResult == DialogResult.OK && !viewModel.RequireFormsAuth
                ? viewModel.Credentials.ToList()
                : Enumerable.Empty<SfNetworkCredential>();
    }
}
