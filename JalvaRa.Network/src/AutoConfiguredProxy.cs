/*
 * Wraps WinHTTP automatic proxy discovery as an IWebProxy. A WinHTTP session is opened at
 * construction. Each GetProxy or IsBypassed call then asks WinHTTP for the destination's proxy,
 * either by DHCP and DNS auto-detection or from a given configuration script URL. The first proxy
 * returned is written into one shared inner WebProxy, which makes the actual decision, so each
 * query rewrites state that later queries also read. Disposing closes the session handle.
 */
using System;
using System.Reflection;
using System.Net;
using JalvaRa.Diagnostics;
using JalvaRa.Interop.Windows;
using System.Runtime.InteropServices;

namespace JalvaRa.Network
{
	internal class AutoConfiguredProxy : IWebProxy, IDisposable
	{
		private SafeHttpHandle _sessionHandle;
		private bool _disposed = false;
		/// <summary>
		/// Empty means auto-detect; any other value is used as the script URL in every lookup.
		/// </summary>
		private string _autoConfigFileUrl = string.Empty;
		/// <summary>
		/// Holds the address, bypass list and credentials; GetProxy overwrites its address on each
		/// lookup and IsBypassed reads it back.
		/// </summary>
		private WebProxy _innerProxy = new WebProxy();

		[DllImport("kernel32.dll")]
		private static extern IntPtr GlobalFree(IntPtr hMem);

		public AutoConfiguredProxy()
		{
			FunctionTrace trace = FunctionTrace.Enter(MethodInfo.GetCurrentMethod());
			// The session itself is opened with no proxy; a zero handle is only logged here, and
			// every later lookup then returns null.
			_sessionHandle = new SafeHttpHandle(WinHttp.WinHttpOpen(null, WinHttp.AccessType.NoProxy, null, null, 0));
			if (_sessionHandle.Handle == IntPtr.Zero)
			{
				trace.Error("There was a problem trying to open a handle to the HttpApi. Error = {0}", Marshal.GetLastWin32Error());
			}
			trace.Exit();
		}

		/// <summary>
		/// Chaining to this() opens the session before the script URL is stored.
		/// </summary>
		public AutoConfiguredProxy(string AutoConfigurationScriptUrl)
			: this()
		{
			_autoConfigFileUrl = AutoConfigurationScriptUrl;
		}

		public bool UseCurrentUser
		{
			get
			{
				return _innerProxy.UseDefaultCredentials;
			}
			set
			{
				_innerProxy.UseDefaultCredentials = value;
			}
		}

		private ProxyInfo GetProxyInformationForUri(Uri destination)
		{
			FunctionTrace trace = FunctionTrace.Enter(MethodInfo.GetCurrentMethod());
			ProxyInfo retval = new ProxyInfo();
			if (_sessionHandle.Handle != IntPtr.Zero)
			{
				WinHttp.WINHTTP_PROXY_INFO proxyInformation;
				WinHttp.WINHTTP_AUTOPROXY_OPTIONS options = new WinHttp.WINHTTP_AUTOPROXY_OPTIONS();
				options.AutoLogonIfChallenged = true;
				// Without a script URL, WinHTTP discovers one through DHCP and DNS A-record
				// lookups; otherwise it fetches the given script directly.
				if (string.IsNullOrEmpty(_autoConfigFileUrl))
				{
					options.Flags = WinHttp.AutoProxyFlags.AutoDetect;
					options.AutoDetectFlags = WinHttp.AutoDetectType.Dhcp | WinHttp.AutoDetectType.DnsA;
					options.AutoConfigUrl = null;

				}
				else
				{
					options.Flags = WinHttp.AutoProxyFlags.AutoProxyConfigUrl;
					options.AutoDetectFlags = 0;
					options.AutoConfigUrl = _autoConfigFileUrl;
				}
				trace.Log("Calling WinHttpGetProxyForUrl");
				if (WinHttp.WinHttpGetProxyForUrl(_sessionHandle.Handle, destination.ToString(), ref options, out proxyInformation))
				{
					trace.Log("WinHttpGetProxyForUrl success.");
					if (proxyInformation.AccessType != WinHttp.AccessType.NoProxy)
					{
						string proxyList = Marshal.PtrToStringUni(proxyInformation.Proxy);
						// Only the first entry is kept: "p1:8080; p2:80;" trims to "p1:8080;
						// p2:80", splits into "p1:8080", "" and "p2:80", and yields "p1:8080".
						retval.Proxy = proxyList == null ? null : proxyList.Trim(';', ' ').Split(';', ' ')[0];
						if (proxyInformation.ProxyBypass != IntPtr.Zero)
						{
							string retrievedList = Marshal.PtrToStringUni(proxyInformation.ProxyBypass);
							if (!string.IsNullOrEmpty(retrievedList) && retrievedList.Split(new char[] { ';' }).Length == 1)
							{ //string array of 1 item means that the part of the string after split didn't exist.
								string[] tmpBypassList = retrievedList.Split(new char[] { ' ' });
							}
						}
						else
						{
							retval.BypassList = null;
						}
					}
					else
					{
						trace.Log("No proxy should be used, returning an empty result.");
						// An empty result makes GetProxy clear the inner proxy's address so the
						// request goes direct.
					}
					// WinHTTP allocated both strings; after copying, they are freed here on every
					// successful lookup, whatever the access type was.
					if (proxyInformation.Proxy != IntPtr.Zero)
					{
						GlobalFree(proxyInformation.Proxy);
					}
					if (proxyInformation.ProxyBypass != IntPtr.Zero)
					{
						GlobalFree(proxyInformation.ProxyBypass);
					}
				}
				else
				{
					trace.Error("There was an error trying to automatically detect the proxy server: {0}", Marshal.GetLastWin32Error());
					trace.Log("No proxy will be used, returning null.");
					// Null, unlike an empty result, makes GetProxy keep whatever address the inner
					// proxy already has.
					retval = null;
				}
			}
			else
			{
				trace.Error("WinHttp session handle is null, bailing out.");
				trace.Log("No proxy will be used, returning null.");
				retval = null;
			}
			trace.Exit();
			return retval;
		}

		public ICredentials Credentials
		{
			get
			{
				return _innerProxy.Credentials;
			}
			set
			{
				// Explicit credentials other than the default ones turn UseDefaultCredentials off
				// before being stored.
				if (value != CredentialCache.DefaultCredentials && _innerProxy.UseDefaultCredentials)
				{
					_innerProxy.UseDefaultCredentials = false;
				}
				_innerProxy.Credentials = value;
			}
		}

		public Uri GetProxy(Uri destination)
		{
			ProxyInfo proxyInformation = GetProxyInformationForUri(destination);
			if (proxyInformation != null && !string.IsNullOrEmpty(proxyInformation.Proxy))
			{
				if (proxyInformation.Proxy.StartsWith(Uri.UriSchemeHttp + "://", true, System.Globalization.CultureInfo.InvariantCulture)
					|| proxyInformation.Proxy.StartsWith(Uri.UriSchemeHttps + "://", true, System.Globalization.CultureInfo.InvariantCulture))
				{
					_innerProxy.Address = new Uri(proxyInformation.Proxy);
				}
				else
				{
					_innerProxy.Address = new Uri("http://" + proxyInformation.Proxy);
				}
				if (proxyInformation.BypassList != null)
				{
					_innerProxy.BypassList = proxyInformation.BypassList;
				}
			}
			else if (proxyInformation != null)
			{
				_innerProxy.Address = null;
			}
			return _innerProxy.GetProxy(destination);
		}

		public bool IsBypassed(Uri host)
		{
			// Each call therefore performs a full WinHTTP lookup before the inner proxy decides.
			this.GetProxy(host); //set up the bypass list 
			return _innerProxy.IsBypassed(host);
		}

		protected virtual void Dispose(bool Disposing)
		{
			// The _disposed flag makes repeated calls close the session only once; Disposing is
			// not consulted, so the finalizer takes the same path.
			if (!_disposed && _sessionHandle != null)
			{
				_sessionHandle.Dispose();
			}
			_disposed = true;
		}

		~AutoConfiguredProxy()
		{
			this.Dispose(false);
		}

		#region IDisposable Members

		public void Dispose()
		{
			this.Dispose(true);
			GC.SuppressFinalize(this);
		}

		#endregion

		/// <summary>
		/// Owns one WinHTTP handle and closes it at most once, and only if it is non-zero.
		/// </summary>
		private class SafeHttpHandle : IDisposable
		{
			bool _disposed;
			IntPtr _handle = IntPtr.Zero;

			public SafeHttpHandle(IntPtr handle)
			{
				_handle = handle;
			}

			public IntPtr Handle
			{
				get
				{
					return _handle;
				}
			}

			protected virtual void Dispose(bool Disposing)
			{
				if (!_disposed && _handle != IntPtr.Zero)
				{
					WinHttp.WinHttpCloseHandle(_handle);
				}
				_disposed = true;
			}

			~SafeHttpHandle()
			{
				this.Dispose(false);
			}

			#region IDisposable Members

			public void Dispose()
			{
				this.Dispose(true);
				GC.SuppressFinalize(this);
			}

			#endregion 
		}

		/// <summary>
		/// Result of one lookup: Proxy is a single host entry, possibly with a scheme, and
		/// BypassList stays null unless assigned.
		/// </summary>
		private class ProxyInfo
		{
			public string Proxy { get; set; }
			public string[] BypassList { get; set; }
		}
	}
}
