/*
 * Shows the encrypted email options with a view model it creates itself. MaxHeight is the primary
 * screen height less 96, so a 900-unit screen gives 804.
 */
using System.Windows;
using System.Windows.Controls;
using Mitero.Wpf.ViewModels.OptionsDialog;

namespace Mitero.Wpf.Views.OptionsDialog
{
    public partial class EncryptedEmailOptionsView : UserControl
    {
        public EncryptedEmailOptionsView()
        {
            MaxHeight = SystemParameters.PrimaryScreenHeight - 96;
            InitializeComponent();
            DataContext = new EncryptedEmailOptionsViewModel();
        }
    }
}
