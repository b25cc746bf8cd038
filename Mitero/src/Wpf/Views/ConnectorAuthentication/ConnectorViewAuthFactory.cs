namespace Mitero.Wpf.Views.ConnectorAuthentication
{
    /// <summary>
    /// Gives the connector sign-in view.
    /// </summary>
    public class ConnectorViewAuthFactory : IConnectorViewAuthFactory
    {
        public ConnectorAuthenticationViewBase Get()
        {
            return new ConnectorAuthenticationView();
        }
    }
}
