// Stands in for the workspace app SDK Obrotro.Workspace.Client.SDK (a host component, not served by any
// registry here). CWAWorkspaceApp answers as a running workspace app with no signed-in user; a tester signs a
// user in by setting SignedInUser. While listening, signing the user out or changing to another user raises
// the matching notification, as the app does.
using System;
using System.Threading.Tasks;

namespace Obrotro.Workspace.Client.SDK
{
	/// <summary>
	/// The app's answer: the signed-in user, the user's secondary token and the cloud data (JSON) for the account.
	/// </summary>
	public class SFMessage
	{
		public string UserName { get; set; }
		public string SecondaryToken { get; set; }
		public string ShareFileData { get; set; }
	}

	public class ListenerEventArgs : EventArgs
	{
		public Exception CustomException { get; set; }
	}

	public interface ICWAWorkspaceApp
	{
		event EventHandler<ListenerEventArgs> ListenerError;
		event EventHandler ReceiverAppExited;
		event EventHandler ReceiverLoggedOff;
		event EventHandler PrimaryAccountChanged;

		/// <summary>The signed-in user's secondary token; null when no user is signed in.</summary>
		Task<SFMessage> GetToken();

		/// <summary>The signed-in user; null when no user is signed in.</summary>
		Task<SFMessage> GetLoggedInUser();

		/// <summary>Tells the app the user logged off here; the app signs its user out too.</summary>
		Task NotifyLogOff();

		/// <summary>Starts delivering the app's notifications.</summary>
		void ListenNotification();
	}

	public class CWAWorkspaceApp : ICWAWorkspaceApp
	{
		private SFMessage signedInUser;
		private bool listening;

		public event EventHandler<ListenerEventArgs> ListenerError;
		public event EventHandler ReceiverAppExited;
		public event EventHandler ReceiverLoggedOff;
		public event EventHandler PrimaryAccountChanged;

		/// <summary>
		/// The user signed in to the app (null: none).
		/// </summary>
		public SFMessage SignedInUser
		{
			get { return signedInUser; }
			set
			{
				var previous = signedInUser;
				signedInUser = value;
				if (!listening || previous == null)
				{
					return;
				}
				if (value == null)
				{
					ReceiverLoggedOff?.Invoke(this, EventArgs.Empty);
				}
				else if (value.UserName != previous.UserName)
				{
					PrimaryAccountChanged?.Invoke(this, EventArgs.Empty);
				}
			}
		}

		public Task<SFMessage> GetToken()
		{
			return Task.FromResult(signedInUser);
		}

		public Task<SFMessage> GetLoggedInUser()
		{
			return Task.FromResult(signedInUser);
		}

		public Task NotifyLogOff()
		{
			SignedInUser = null;
			return Task.CompletedTask;
		}

		public void ListenNotification()
		{
			listening = true;
		}
	}
}
