using System;
using System.Windows;
using System.Windows.Controls;
using Mitero.Wpf.ViewModels.ThirdPartyNotices;

namespace Mitero.Wpf.Views.ThirdPartyNotices
{
    public partial class ThirdPartyNoticesView : UserControl
    {
        public ThirdPartyNoticesView(ThirdPartyNoticesViewModel viewModel)
        {
            InitializeComponent();
            DataContext = viewModel;
        }

        /// <summary>
        /// Raised by the OK button; the view model has no commands, so the host listens here.
        /// </summary>
        public event EventHandler CloseRequested;

        private void OkButton_Click(object sender, RoutedEventArgs e)
        {
            CloseRequested?.Invoke(this, EventArgs.Empty);
        }
    }
}
