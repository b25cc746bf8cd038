/*
 * Code-behind for the general options page: it caps its own height, binds a new view model, and
 * tells that view model when the threshold box is cleared.
 */
using System.Windows;
using System.Windows.Controls;
using Mitero.Wpf.ViewModels.OptionsDialog;

namespace Mitero.Wpf.Views.OptionsDialog
{
    public partial class GeneralOptionsView : UserControl
    {
        public GeneralOptionsView()
        {
            // Keeps the page 96 units shorter than the primary screen; a screen 1080 high gives
            // 984.
            MaxHeight = SystemParameters.PrimaryScreenHeight - 96;
            InitializeComponent();
            DataContext = new GeneralOptionsViewModel();
        }

        private void TextBox_TextChanged(object sender, TextChangedEventArgs e)
        {
            // Only empty or whitespace text triggers the call; the cast relies on the view model
            // set in the constructor.
            if (string.IsNullOrWhiteSpace(ConvertThresholdText.Text))
            {
                ((GeneralOptionsViewModel)DataContext).SetEmptyCondition();
            }
        }
    }
}
