/*
 * Factory contract whose Get returns a login view as a UserControl.
 */
using System.Windows.Controls;

namespace Mitero.Wpf.Views.Login
{
    public interface ILoginViewFactory
    {
        UserControl Get();
    }
}
