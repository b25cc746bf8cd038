// Stands in for JalvaRa.Interop.Windows.WinHttp from the JalvaRa interop library (not served by any registry here):
// the winhttp.dll declarations used for proxy auto-configuration. winhttp.dll exists on Windows only; elsewhere
// the first call throws DllNotFoundException.
using System;
using System.Runtime.InteropServices;

namespace JalvaRa.Interop.Windows
{
	public static class WinHttp
	{
		public enum AccessType : int
		{
			NoProxy = 1,
		}

		[Flags]
		public enum AutoProxyFlags : int
		{
			AutoDetect = 0x1,
			AutoProxyConfigUrl = 0x2,
		}

		[Flags]
		public enum AutoDetectType : int
		{
			Dhcp = 0x1,
			DnsA = 0x2,
		}

		[StructLayout(LayoutKind.Sequential, CharSet = CharSet.Unicode)]
		public struct WINHTTP_AUTOPROXY_OPTIONS
		{
			public AutoProxyFlags Flags;
			public AutoDetectType AutoDetectFlags;
			[MarshalAs(UnmanagedType.LPWStr)]
			public string AutoConfigUrl;
			private IntPtr _reserved1;
			private int _reserved2;
			[MarshalAs(UnmanagedType.Bool)]
			public bool AutoLogonIfChallenged;
		}

		[StructLayout(LayoutKind.Sequential)]
		public struct WINHTTP_PROXY_INFO
		{
			public AccessType AccessType;
			public IntPtr Proxy;
			public IntPtr ProxyBypass;
		}

		[DllImport("winhttp.dll", SetLastError = true, CharSet = CharSet.Unicode)]
		public static extern IntPtr WinHttpOpen(string userAgent, AccessType accessType, string proxyName, string proxyBypass, int flags);

		[DllImport("winhttp.dll", SetLastError = true, CharSet = CharSet.Unicode)]
		[return: MarshalAs(UnmanagedType.Bool)]
		public static extern bool WinHttpGetProxyForUrl(IntPtr session, string url, ref WINHTTP_AUTOPROXY_OPTIONS options, out WINHTTP_PROXY_INFO proxyInfo);

		[DllImport("winhttp.dll", SetLastError = true)]
		[return: MarshalAs(UnmanagedType.Bool)]
		public static extern bool WinHttpCloseHandle(IntPtr handle);
	}
}
