/*
 * A reusable dialog footer that exposes Save, Cancel and Use Defaults actions as bindable ICommand
 * dependency properties. It also exposes whether Use Defaults is shown and the captions of the
 * positive and negative buttons. The hosting dialog supplies its own commands, and the captions
 * start as localized Save and Cancel text.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

using Mitero.Localization;

namespace Mitero.Wpf.Controls.DialogFooter
{
	/// <summary>
	/// Interaction logic for DialogFooterControl.xaml
	/// </summary>
	public partial class DialogFooterControl : UserControl
	{
		/// <summary>
		/// All command and content properties default to null. nameof keeps each registered name
		/// equal to its wrapper property, which XAML name lookup relies on.
		/// </summary>
		public static readonly DependencyProperty SaveCommandProperty =
			DependencyProperty.Register(nameof(SaveCommand), typeof(ICommand), typeof(DialogFooterControl), new PropertyMetadata(null));
		public static readonly DependencyProperty CancelCommandProperty =
			DependencyProperty.Register(nameof(CancelCommand), typeof(ICommand), typeof(DialogFooterControl), new PropertyMetadata(null));
		public static readonly DependencyProperty UseDefaultsCommandProperty =
			DependencyProperty.Register(nameof(UseDefaultsCommand), typeof(ICommand), typeof(DialogFooterControl), new PropertyMetadata(null));
		/// <summary>
		/// This is the one property with a non-null default: it is true unless a dialog sets it to
		/// false.
		/// </summary>
		public static readonly DependencyProperty IsUseDefaultsVisibleProperty =
			DependencyProperty.Register(nameof(IsUseDefaultsVisible), typeof(bool), typeof(DialogFooterControl), new PropertyMetadata(true));
		public static readonly DependencyProperty PositiveButtonContentProperty =
			DependencyProperty.Register(nameof(PositiveButtonContent), typeof(object), typeof(DialogFooterControl), new PropertyMetadata(null));
		public static readonly DependencyProperty NegativeButtonContentProperty =
			DependencyProperty.Register(nameof(NegativeButtonContent), typeof(object), typeof(DialogFooterControl), new PropertyMetadata(null));

		/// <summary>
		/// Invoked when the user clicks the Save button. 
		/// </summary>
		public ICommand SaveCommand
		{
			// XAML and bindings call GetValue and SetValue directly and skip these wrappers, so
			// logic added here would not run for bound values.
			get { return (ICommand)GetValue(SaveCommandProperty); }
			set { SetValue(SaveCommandProperty, value); }
		}

		/// <summary>
		/// Invoked when the user clicks the Cancel button. 
		/// </summary>
		public ICommand CancelCommand
		{
			get { return (ICommand)GetValue(CancelCommandProperty); }
			set { SetValue(CancelCommandProperty, value); }
		}

		/// <summary>
		/// Invoked when the user clicks the Use Defaults hyperlink. 
		/// </summary>
		public ICommand UseDefaultsCommand
		{
			get { return (ICommand)GetValue(UseDefaultsCommandProperty); }
			set { SetValue(UseDefaultsCommandProperty, value); }
		}

		public bool IsUseDefaultsVisible
		{
			get { return (bool)GetValue(IsUseDefaultsVisibleProperty); }
			set { SetValue(IsUseDefaultsVisibleProperty, value); }
		}

		public object PositiveButtonContent
		{
			get { return GetValue(PositiveButtonContentProperty); }
			set { SetValue(PositiveButtonContentProperty, value); }
		}

		public object NegativeButtonContent
		{
			get { return GetValue(NegativeButtonContentProperty); }
			set { SetValue(NegativeButtonContentProperty, value); }
		}

		public DialogFooterControl()
		{
			InitializeComponent();

			// These are set after InitializeComponent as local values. Attributes or bindings
			// written on the control in a parent's markup are applied after the constructor
			// returns, so they replace these values; for example, a dialog can show Apply instead
			// of Save.
			PositiveButtonContent = Localized.Save;
			NegativeButtonContent = Localized.Cancel;
		}
	}
}
