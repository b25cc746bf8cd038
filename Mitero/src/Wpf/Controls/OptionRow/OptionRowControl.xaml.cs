/*
 * A row control whose Title, ImageSource and EditCommand are bindable dependency properties, each
 * defaulting to null, for its markup to display or invoke.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;

namespace Mitero.Wpf.Controls.OptionRow
{
    /// <summary>
    /// Interaction logic for OptionRowControl.xaml
    /// </summary>
    public partial class OptionRowControl : UserControl
    {
        /// <summary>
        /// These are registered with string literals rather than nameof, so each name must stay
        /// identical to its wrapper property. Renaming one without the other stops XAML from
        /// resolving it.
        /// </summary>
        public static readonly DependencyProperty EditCommandProperty =
          DependencyProperty.Register("EditCommand", typeof(ICommand), typeof(OptionRowControl), new PropertyMetadata(null));
    
        public static readonly DependencyProperty TitleProperty =
          DependencyProperty.Register("Title", typeof(string), typeof(OptionRowControl), new PropertyMetadata(null));
    
        public static readonly DependencyProperty ImageSourceProperty =
          DependencyProperty.Register("ImageSource", typeof(ImageSource), typeof(OptionRowControl), new PropertyMetadata(null));
    
    	/// <summary>
    	/// Invoked when the user clicks the Edit text-link on the row. 
    	/// </summary>
        public ICommand EditCommand
        {
            // The casts mirror the registered types. Bindings bypass these wrappers through
            // GetValue and SetValue, so extra logic belongs elsewhere.
            get { return (ICommand)this.GetValue(EditCommandProperty); }
            set { this.SetValue(EditCommandProperty, value); }
        }
    
        public string Title
        {
            get { return (string)this.GetValue(TitleProperty); }
            set { this.SetValue(TitleProperty, value); }
        }
    
        public ImageSource ImageSource
        {
            get { return (ImageSource)this.GetValue(ImageSourceProperty); }
            set { this.SetValue(ImageSourceProperty, value); }
        }
    
        public OptionRowControl()
        {
            this.InitializeComponent();
        }
    }
}
