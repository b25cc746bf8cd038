/*
 * Clicking the revoke-access hyperlink sets SentRevokeMessage to true for the owner to read;
 * nothing here resets it.
 */
using System.Windows;
using System.Windows.Controls;

namespace Mitero.Wpf.Controls.MessageHeader
{
	/// <summary>
	/// Interaction logic for MessageHeader.xaml
	/// </summary>
	public partial class MessageHeaderControl : UserControl
	{
		public bool SentRevokeMessage { get; set; }

		public MessageHeaderControl()
		{
			InitializeComponent();
		}

		private void RevokeAccessHyperlink_Click(object sender, RoutedEventArgs e)
		{
			SentRevokeMessage = true;
		}
	}
}
