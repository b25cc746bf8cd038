// Stands in for the analytics client (ShareFile.Pendo.Client.Models, ShareFile.Pendo.Client.Settings,
// ShareFile.Client.Pendo), not served by any registry here: PendoClient sends nothing over the network and
// keeps every event it is sent in a list.
using System;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace ShareFile.Pendo.Client.Models
{
	public class BrowserContext
	{
		public string UserAgent { get; set; }
	}

	/// <summary>
	/// The event's properties; TryAdd keeps the value already stored under a key.
	/// </summary>
	public class TrackEventProperties : Dictionary<string, string>
	{
		public bool TryAdd(string key, string value)
		{
			if (ContainsKey(key))
			{
				return false;
			}
			Add(key, value);
			return true;
		}
	}

	public class TrackEvent
	{
		public string EventName { get; set; }
		public string AccountId { get; set; }
		public string VisitorId { get; set; }
		public DateTimeOffset Timestamp { get; set; }
		public BrowserContext Context { get; set; }
		public TrackEventProperties Properties { get; set; } = new TrackEventProperties();
	}
}

namespace ShareFile.Pendo.Client.Settings
{
	public interface IPendoSettings
	{
		string TrackEventSecretKey { get; }
	}

	public class PendoSettings : IPendoSettings
	{
		public string TrackEventSecretKey { get; set; }
	}
}

namespace ShareFile.Client.Pendo
{
	using ShareFile.Pendo.Client.Models;
	using ShareFile.Pendo.Client.Settings;

	public interface IPendoClient
	{
		Task SendEvent(TrackEvent trackEvent);
	}

	public class PendoClient : IPendoClient
	{
		private readonly IPendoSettings settings;
		private readonly List<TrackEvent> sentEvents = new List<TrackEvent>();

		public PendoClient(IPendoSettings settings)
		{
			this.settings = settings;
		}

		/// <summary>
		/// A copy of the events sent so far, oldest first.
		/// </summary>
		public IReadOnlyList<TrackEvent> SentEvents
		{
			get { lock (sentEvents) { return sentEvents.ToArray(); } }
		}

		public Task SendEvent(TrackEvent trackEvent)
		{
			if (trackEvent == null)
			{
				throw new ArgumentNullException(nameof(trackEvent));
			}
			if (string.IsNullOrEmpty(settings?.TrackEventSecretKey))
			{
				throw new InvalidOperationException("No track event secret key is set.");
			}
			lock (sentEvents)
			{
				sentEvents.Add(trackEvent);
			}
			return Task.CompletedTask;
		}
	}
}
