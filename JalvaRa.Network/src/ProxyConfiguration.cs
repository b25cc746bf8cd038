using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Reflection;
using System.Text.RegularExpressions;
using JalvaRa.Diagnostics;

namespace JalvaRa.Network
{
	/// <summary>
	/// Builds the proxy saved in the proxy settings file: one "key=value" a line, '#' starts a comment, keys
	/// ignore case, unknown keys are ignored.
	/// Mode = none | system | manual | auto (default system); Address = the manual proxy ("host:port" means http);
	/// Bypass = ';'-separated host patterns for the manual proxy, '*' and '?' as wildcards, "&lt;local&gt;" for
	/// names without a dot; Script = the auto-config script URL (empty: auto-detect); ResetOnNetworkChange = true | false.
	/// A missing file, a file that cannot be read or parsed, or a proxy that cannot be had on this machine
	/// (auto-config needs winhttp.dll) gives the system proxy; the reason is traced.
	/// </summary>
	public class ProxyConfiguration
	{
		/// <summary>
		/// Where the settings file is read; settable so a host or a test can point elsewhere.
		/// </summary>
		public static string SavedConfigPath { get; set; } = Path.Combine(
			Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), "JalvaRa", "proxy.config");

		public INetworkStatusManager NetworkStatusManager { get; set; }

		/// <summary>
		/// Read from the settings file by the last GetProxy or GetProxyFromSavedConfig call.
		/// </summary>
		public bool ResetProxyOnNetworkChange { get; private set; }

		/// <summary>
		/// The network id GetProxy last built the proxy for; null until then or without a status manager.
		/// </summary>
		public Guid? ConfigurationNetworkId { get; private set; }

		/// <summary>
		/// Builds the saved proxy and records the network it was built for.
		/// </summary>
		public IWebProxy GetProxy()
		{
			ConfigurationNetworkId = NetworkStatusManager?.CurrentNetworkId;
			return GetProxyFromSavedConfig();
		}

		public IWebProxy GetProxyFromSavedConfig()
		{
			FunctionTrace trace = FunctionTrace.Enter(MethodInfo.GetCurrentMethod());
			IWebProxy proxy;
			ResetProxyOnNetworkChange = false;
			try
			{
				if (!File.Exists(SavedConfigPath))
				{
					trace.Log("No saved proxy configuration at " + SavedConfigPath + ", using the system proxy.");
					proxy = SystemProxy();
				}
				else
				{
					var settings = ReadSettings(SavedConfigPath);
					ResetProxyOnNetworkChange = settings.TryGetValue("ResetOnNetworkChange", out var reset) && bool.Parse(reset);
					proxy = CreateProxy(settings);
				}
			}
			catch (Exception ex)
			{
				trace.Error("Saved proxy configuration {0} not usable, using the system proxy: {1}", SavedConfigPath, ex);
				proxy = SystemProxy();
			}
			trace.Exit();
			return proxy;
		}

		private static Dictionary<string, string> ReadSettings(string path)
		{
			var settings = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);
			var lines = File.ReadAllLines(path);
			for (int i = 0; i < lines.Length; i++)
			{
				var line = lines[i].Trim();
				if (line.Length == 0 || line.StartsWith("#"))
				{
					continue;
				}
				int equals = line.IndexOf('=');
				if (equals <= 0)
				{
					throw new FormatException("Line " + (i + 1) + " is not key=value.");
				}
				settings[line.Substring(0, equals).Trim()] = line.Substring(equals + 1).Trim();
			}
			return settings;
		}

		private static IWebProxy CreateProxy(Dictionary<string, string> settings)
		{
			settings.TryGetValue("Mode", out var mode);
			switch ((mode ?? "system").ToLowerInvariant())
			{
				case "none":
					return new WebProxy();
				case "system":
					return SystemProxy();
				case "manual":
					if (!settings.TryGetValue("Address", out var address) || address.Length == 0)
					{
						throw new FormatException("Mode manual needs an Address.");
					}
					settings.TryGetValue("Bypass", out var bypass);
					var entries = (bypass ?? string.Empty).Split(';').Select(e => e.Trim()).Where(e => e.Length > 0).ToList();
					bool bypassLocal = entries.RemoveAll(e => e.Equals("<local>", StringComparison.OrdinalIgnoreCase)) > 0;
					// WebProxy matches each entry as a regular expression against "scheme://host[:port]".
					var patterns = entries.Select(e => "^(?:[^:/]+://)?" + Regex.Escape(e).Replace(@"\*", ".*").Replace(@"\?", ".") + @"(?::\d+)?$").ToArray();
					var uri = new Uri(address.Contains("://") ? address : "http://" + address);
					return new WebProxy(uri, bypassLocal, patterns) { UseDefaultCredentials = true };
				case "auto":
					settings.TryGetValue("Script", out var script);
					return new AutoConfiguredProxy(script) { UseCurrentUser = true };
				default:
					throw new FormatException("Unknown Mode " + mode + ".");
			}
		}

		private static IWebProxy SystemProxy()
		{
			var proxy = WebRequest.GetSystemWebProxy();
			proxy.Credentials = CredentialCache.DefaultCredentials;
			return proxy;
		}
	}
}
