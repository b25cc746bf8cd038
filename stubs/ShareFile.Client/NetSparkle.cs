// Stands in for the updater ShareFile.Client.Windows.NetSparkle (not served by any registry here): reads the
// appcast the configuration names and reports an update only when the appcast lists a version newer than the
// running assembly's. Installing is not rebuilt: DoUpdate downloads the installer to <temp>/NetSparkleDownloads and raises
// the events without installing anything.
//
// Appcast: any XML whose "item" elements carry the attributes version and url (releaseNotes and canary="true"
// are optional), e.g. <appcast><item version="9.0.0.0" url="file:///tmp/setup.msi"/></appcast>. A canary item is
// offered only up to CanaryMaxVersion. The appcast URL may be a local file path, a file:// URL or http(s).
using System;
using System.IO;
using System.Linq;
using System.Net;
using System.Reflection;
using System.Threading.Tasks;
using System.Xml.Linq;

namespace ShareFile.Client.Windows.NetSparkle
{
	public static class NetSparkleLogging
	{
		public enum LogLevel
		{
			Trace,
			Debug,
			Info,
			Warning,
			Error,
			Fatal,
		}

		public static event EventHandler<NetSparkleLoggingEventArgs> LogEvent;

		internal static void Write(LogLevel level, string message, Exception exception = null)
		{
			LogEvent?.Invoke(null, new NetSparkleLoggingEventArgs { Level = level, Message = message, Exception = exception });
		}
	}

	public class NetSparkleLoggingEventArgs : EventArgs
	{
		public NetSparkleLogging.LogLevel Level { get; set; }
		public string Message { get; set; }
		public Exception Exception { get; set; }
	}

	public class NetSparkleAppCastItem
	{
		public string Version { get; set; }
		public string DownloadLink { get; set; }
		public string ReleaseNotesLink { get; set; }
	}

	public class UpdateAvailableEventArgs : EventArgs
	{
		public NetSparkleAppCastItem UpdateItem { get; set; }
	}

	public class DownloadCompletedEventArgs : EventArgs
	{
		public bool Success { get; set; }
		public Exception Exception { get; set; }
	}

	public class InstallCompletedEventArgs : EventArgs
	{
		public bool Success { get; set; }
		public Exception Exception { get; set; }
	}

	public class NetSparkleConfiguration : IDisposable
	{
		/// <param name="installedVersion">The version to compare with; null means the reference assembly's version.</param>
		public NetSparkleConfiguration(string appCastUrl, Version installedVersion, Assembly referenceAssembly)
		{
			AppCastUrl = appCastUrl;
			InstalledVersion = installedVersion ?? referenceAssembly.GetName().Version;
		}

		public string AppCastUrl { get; }
		public Version InstalledVersion { get; }
		public Version CanaryMaxVersion { get; set; }
		public IWebProxy WebProxy { get; set; }
		/// <summary>When set, an update found by the loop is taken at once (DoUpdate) without asking.</summary>
		public bool EnableSilentMode { get; set; }
		// Kept for the installer, which this stand-in does not run.
		public string InstallerMsiCommandLineArgs { get; set; }
		public string InstallerExeCommandLineArgs { get; set; }
		public bool RequireDsaSignatureCheck { get; set; }
		public bool DsaPublicKeyInReferenceAssembly { get; set; }
		public bool RestartAppAfterUpdate { get; set; }
		public bool WaitForInstallerCompletion { get; set; }
		public bool IsDisposed { get; private set; }

		public void Dispose()
		{
			IsDisposed = true;
		}
	}

	public class NetSparkle : IDisposable
	{
		private readonly NetSparkleConfiguration config;
		private System.Timers.Timer loopTimer;

		public NetSparkle(NetSparkleConfiguration config)
		{
			this.config = config;
		}

		public event EventHandler<UpdateAvailableEventArgs> UpdateAvailableEvent;
		public event EventHandler<DownloadCompletedEventArgs> DownloadCompletedEvent;
		public event EventHandler<InstallCompletedEventArgs> InstallCompletedEvent;

		public void SetCanaryMaxVersion(Version version)
		{
			config.CanaryMaxVersion = version;
		}

		/// <summary>
		/// Reads the appcast and gives the newest item above the installed version; false when there is none
		/// or the appcast cannot be read.
		/// </summary>
		public bool IsUpdateRequired(out NetSparkleAppCastItem item)
		{
			item = null;
			try
			{
				string xml;
				if (File.Exists(config.AppCastUrl))
				{
					xml = File.ReadAllText(config.AppCastUrl);
				}
				else
				{
					using (var client = new WebClient { Proxy = config.WebProxy })
					{
						xml = client.DownloadString(config.AppCastUrl);
					}
				}
				Version newest = config.InstalledVersion;
				foreach (var element in XDocument.Parse(xml).Descendants().Where(e => e.Name.LocalName == "item"))
				{
					if (!Version.TryParse((string)element.Attribute("version"), out var version) || version <= newest)
					{
						continue;
					}
					if ((bool?)element.Attribute("canary") == true && (config.CanaryMaxVersion == null || version > config.CanaryMaxVersion))
					{
						continue;
					}
					newest = version;
					item = new NetSparkleAppCastItem
					{
						Version = (string)element.Attribute("version"),
						DownloadLink = (string)element.Attribute("url"),
						ReleaseNotesLink = (string)element.Attribute("releaseNotes"),
					};
				}
			}
			catch (Exception ex)
			{
				NetSparkleLogging.Write(NetSparkleLogging.LogLevel.Error, "Cannot read the appcast " + config.AppCastUrl, ex);
				item = null;
			}
			NetSparkleLogging.Write(NetSparkleLogging.LogLevel.Info,
				item == null ? "No update above " + config.InstalledVersion : "Update " + item.Version + " found");
			return item != null;
		}

		/// <summary>
		/// Downloads the item's installer to &lt;temp&gt;/NetSparkleDownloads in the background, then raises DownloadCompletedEvent
		/// and, after a good download, InstallCompletedEvent; nothing is installed.
		/// </summary>
		public void DoUpdate(NetSparkleAppCastItem item)
		{
			Task.Run(() =>
			{
				string target;
				try
				{
					var uri = File.Exists(item.DownloadLink) ? new Uri(Path.GetFullPath(item.DownloadLink)) : new Uri(item.DownloadLink);
					var folder = Directory.CreateDirectory(Path.Combine(Path.GetTempPath(), "NetSparkleDownloads")).FullName;
					target = Path.Combine(folder, Path.GetFileName(uri.LocalPath));
					using (var client = new WebClient { Proxy = config.WebProxy })
					{
						client.DownloadFile(uri, target);
					}
				}
				catch (Exception ex)
				{
					NetSparkleLogging.Write(NetSparkleLogging.LogLevel.Error, "Download of " + item.DownloadLink + " failed", ex);
					DownloadCompletedEvent?.Invoke(this, new DownloadCompletedEventArgs { Success = false, Exception = ex });
					return;
				}
				DownloadCompletedEvent?.Invoke(this, new DownloadCompletedEventArgs { Success = true });
				NetSparkleLogging.Write(NetSparkleLogging.LogLevel.Info, "Installer saved to " + target + "; installing is not done by this stand-in");
				InstallCompletedEvent?.Invoke(this, new InstallCompletedEventArgs { Success = true });
			});
		}

		/// <summary>
		/// Checks at once, then every updateCheckFrequency; with round set, only the one check is made.
		/// </summary>
		public void StartLoop(bool round, TimeSpan updateCheckFrequency)
		{
			StopLoop();
			if (!round)
			{
				loopTimer = new System.Timers.Timer(updateCheckFrequency.TotalMilliseconds);
				loopTimer.Elapsed += (sender, e) => Check();
				loopTimer.Start();
			}
			Task.Run(() => Check());
		}

		public void StopLoop()
		{
			loopTimer?.Dispose();
			loopTimer = null;
		}

		private void Check()
		{
			if (IsUpdateRequired(out var item))
			{
				UpdateAvailableEvent?.Invoke(this, new UpdateAvailableEventArgs { UpdateItem = item });
				if (config.EnableSilentMode)
				{
					DoUpdate(item);
				}
			}
		}

		public void Dispose()
		{
			StopLoop();
		}
	}
}
