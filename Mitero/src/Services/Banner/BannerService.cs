/*
 * Inserts and removes share banners in a mail body, using the HTML path for HTML and rich-text
 * bodies and the text path for plain bodies. The async entry point passes the insert to the
 * delayed-action service, which calls back with the mail item for the given window type. Insert
 * and remove share one static lock, so they never run at the same time, even across instances.
 * BannerInsertionInProgress lets other code see when an insert is under way.
 */
using System;
using System.Threading.Tasks;
using Mitero.Banner;
using Mitero.ShareInfo;
using Microsoft.Office.Interop.Outlook;
using Exception = System.Exception;

namespace Mitero.Services.Banner
{
	public class BannerService : IBannerService
	{
		private readonly IDelayedActionService delayedActionService;
		private readonly ILoggingService loggingService;
		private const string LogPrefix = "[BannerService]";
		/// <summary>
		/// The lock is static, so every BannerService instance waits on the same object.
		/// </summary>
		private static readonly object BannerLock = new();
		public bool BannerInsertionInProgress { get; private set; }

		public BannerService(
			IDelayedActionService delayedActionService, 
			ILoggingService loggingService)
		{
			this.delayedActionService = delayedActionService;
			this.loggingService = loggingService;
		}

		public async Task InsertBannerAsync(ShareInfoBase shareInfo, OutlookWindowType windowType)
		{
			// The flag is raised before awaiting, so it already reads true while the delayed
			// action is still pending.
			BannerInsertionInProgress = true;
			
			await delayedActionService.ExecuteWithContextAsync(
				windowType,
				mailItem => InsertBanner(
					mailItem,
					shareInfo, 
					windowType));
		}
		
		public void InsertBanner(MailItem mailItem, ShareInfoBase shareInfo, OutlookWindowType windowType)
		{
			lock (BannerLock)
			{
				// These null checks run before the try block, so their exceptions reach the caller
				// instead of being logged.
				if (mailItem is null)
				{
					throw new ArgumentNullException(nameof(mailItem));
				}
				
				if (shareInfo is null)
				{
					throw new ArgumentNullException(nameof(shareInfo));
				}

				BannerInsertionInProgress = true;
				
				try
				{
					loggingService.Info($"{LogPrefix} Inserting {shareInfo.Description} banner into {mailItem.BodyFormat.ToString()} message.");
					
					// Rich-text bodies go through the same HTML banner path as HTML bodies.
					if (mailItem.BodyFormat == OlBodyFormat.olFormatHTML ||
					    mailItem.BodyFormat == OlBodyFormat.olFormatRichText)
					{
						shareInfo.InsertHtmlBanner(mailItem, windowType);
					}
					else if (mailItem.BodyFormat == OlBodyFormat.olFormatPlain)
					{
						shareInfo.InsertTextBanner(mailItem, windowType);
					}
					else
					{
						// This is thrown inside the try block, so it is caught below and only
						// logged, and the caller sees no exception.
						throw new Exception($"{LogPrefix} Unsupported message format: {mailItem.BodyFormat.ToString()}");
					}
				}
				catch (Exception ex)
				{
					loggingService.Error(ex, $"{LogPrefix} Unable to insert banner into message body.");
				}
				finally
				{
					// The flag is cleared even when the insert failed.
					BannerInsertionInProgress = false;
				}
			}
		}
		
		public void RemoveBanner(MailItem mailItem, SendShareInfo sendShareInfo)
		{
			// Unlike InsertBanner, these checks run before the lock is taken.
			if (mailItem is null)
			{
				throw new ArgumentNullException(nameof(mailItem));
			}
			
			if (sendShareInfo is null)
			{
				throw new ArgumentNullException(nameof(sendShareInfo));
			}
			
			lock (BannerLock)
			{
				try
				{
					if (mailItem.BodyFormat == OlBodyFormat.olFormatHTML ||
					    mailItem.BodyFormat == OlBodyFormat.olFormatRichText)
					{
                        HtmlBannerSend.Remove(mailItem, sendShareInfo);
					}
					else if (mailItem.BodyFormat == OlBodyFormat.olFormatPlain)
					{
                        TextBannerSend.Remove(mailItem, sendShareInfo);
					}
					else
					{
						throw new Exception($"{LogPrefix} Unsupported message format: {mailItem.BodyFormat.ToString()}");
					}
				}
				catch (Exception ex)
				{
					loggingService.Error(ex, $"{LogPrefix} Unable to remove banner.");
				}
			}
		}
		
	}
}
