/*
 * Factory contract whose Get returns a connector authentication view.
 */
using System.Windows.Controls;

namespace Mitero.Wpf.Views.ConnectorAuthentication
{
    public interface IConnectorViewAuthFactory
    {
        ConnectorAuthenticationViewBase Get();
    }
}
