using System.Windows.Controls;

namespace Mitero.Wpf.Controls.Shared
{
    /// <summary>
    /// Button with the padding and hand cursor the dialogs use for their main actions.
    /// </summary>
    public partial class BetterButton : Button
    {
        public BetterButton()
        {
            InitializeComponent();
        }
    }
}
