/*
 * Hosts a WebView2 browser that renders HTML passed to SetWebBrowserDocumentText. The Loaded
 * handler creates the core from the shared environment service, disables user input and completes
 * a task source. Document loads queued before then wait on that task and are skipped if
 * initialization failed. User-initiated navigations are cancelled, and absolute http, https or
 * mailto links go to Process.Start instead.
 */
using System;
using System.Diagnostics;
using System.Runtime.Caching;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Threading;

using Mitero.Services;
using Mitero.Services.WebView2;
using Mitero.Extensions;

using Microsoft.Web.WebView2.Core;

namespace Mitero.Wpf.Controls.EncryptedEmail
{
	/// <summary>
	/// Interaction logic for EncryptedEmailControl.xaml
	/// </summary>
	public partial class EncryptedEmailControl : EncryptedEmailControlBase, IDisposable
	{
		private static readonly string LogPrefix = "[EncryptedEmailControl]";

		private readonly IWebView2Service webView2Service;
		private readonly ILoggingService logger;
		/// <summary>
		/// Links the Loaded event to SetWebBrowserDocumentText: it holds true once the core is
		/// ready, or the initialization exception if setup failed. Because it is completed with
		/// TrySet calls, a later Loaded cannot change the first outcome.
		/// </summary>
		private readonly TaskCompletionSource<bool> webview2LoadedCompletionSource;
		private bool disposedValue;

		public EncryptedEmailControl(
			IWebView2Service webView2Service,
			ILoggingService logger)
		{
			InitializeComponent();

			this.webView2Service = webView2Service;
			this.logger = logger;

			this.webview2LoadedCompletionSource = new TaskCompletionSource<bool>();

			this.Loaded += this.EncryptedEmailControl_Loaded;
		}

		/// <summary>
		/// This is an async void event handler, so the catch keeps an initialization failure from
		/// escaping to the dispatcher and records it in the task source instead.
		/// </summary>
		private async void EncryptedEmailControl_Loaded(object sender, RoutedEventArgs e)
		{
			try
			{
				await this.Browser.EnsureCoreWebView2Async(
					await this.webView2Service.GetWebView2Environment(nameof(EncryptedEmailControl)));

				// Disable user input so messages copied from the browser window does not include the message text from this control
				this.Browser.DisableUserInput();

				this.webview2LoadedCompletionSource.TrySetResult(true);

				this.logger.Debug($"{LogPrefix} EncryptedEmailControl_Loaded completed");
			}
			catch (Exception ex)
			{
				this.logger.Error(ex, $"{LogPrefix} Exception thrown initializing EncryptedEmailControl");
				this.webview2LoadedCompletionSource.TrySetException(ex);
			}
		}

		private void Browser_Navigating(object sender, CoreWebView2NavigationStartingEventArgs e)
		{
			// Navigation that is not initiated by the user (e.g. loading the document text) proceeds as usual
			if (!e.IsUserInitiated)
			{
				return;
			}

			e.Cancel = true;

			// Load web and mail hyperlinks in the default browser or mail handler
			Uri uri;
			// Relative or unparsable URIs, and schemes other than these three (such as file), are
			// dropped after cancellation, so the click has no effect.
			if (!Uri.TryCreate(e.Uri, UriKind.Absolute, out uri) ||
				!(string.Equals(uri.Scheme, Uri.UriSchemeHttp, StringComparison.OrdinalIgnoreCase) ||
				  string.Equals(uri.Scheme, Uri.UriSchemeHttps, StringComparison.OrdinalIgnoreCase) ||
				  string.Equals(uri.Scheme, Uri.UriSchemeMailto, StringComparison.OrdinalIgnoreCase)))
			{
				this.logger.Debug($"{LogPrefix} Not opening link with unsupported scheme");
				return;
			}

			Process.Start(uri.AbsoluteUri);
		}

		public override void SetWebBrowserDocumentText(string html)
		{
			this.Dispatcher.BeginInvoke(DispatcherPriority.Background, new Func<Task>(async () =>
			{
				// WhenAny on a single task waits for it to finish without rethrowing its
				// exception, so the IsFaulted check decides the outcome. Queued at Background
				// priority, this runs after pending higher-priority dispatcher work.
				await Task.WhenAny(this.webview2LoadedCompletionSource.Task);
				
				if (this.webview2LoadedCompletionSource.Task.IsFaulted)
				{
					this.logger.Error($"{LogPrefix} WebView2 initialization failed, not loading encrypted email");
					return;
				}

				this.logger.Debug($"{LogPrefix} Starting browser navigation");

				try
				{
					this.Browser.NavigateToString(html);
				}
				catch (Exception ex)
				{
					this.logger.Error(ex, $"{LogPrefix} Browser.NavigateToString threw an exception");
				}
			}));
		}

		protected virtual void Dispose(bool disposing)
		{
			// disposedValue turns repeated Dispose calls into no-ops.
			if (!this.disposedValue)
			{
				if (disposing)
				{
					if (this.Browser != null)
					{
						this.Browser.NavigationStarting -= this.Browser_Navigating;
						this.Browser.Dispose();
					}

					this.Loaded -= this.EncryptedEmailControl_Loaded;
				}

				this.disposedValue = true;
			}
		}

		public void Dispose()
		{
			this.Dispose(disposing: true);
			GC.SuppressFinalize(this);
		}
	}
}
