/*
 * Handles Outlook inspector (mail window) events for the add-in and keeps one shared item-events
 * connection pointed at the mail item of the most recently activated inspector. Activation also
 * consumes the one-shot encrypted-reply URL and entry id held by the encrypted email service,
 * marks the draft as encrypted and queues a delayed swap of the banner for decrypted content. New
 * inspectors get share info from a shell message or from attachment conversion, plus a banner.
 * Closing cleans share info unless the item is sending, saved or being reopened. Converting from a
 * modal inspector first saves the item and reopens it in a new window.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Reflection;
using Mitero.EncryptedEmail;
using Mitero.Extensions;
using Mitero.Factory;
using Mitero.Helpers;
using Mitero.Mail;
using Mitero.Messages;
using Mitero.Services.Banner;
using Mitero.ShareInfo;
using Mitero.Wpf.ViewModels.EncryptedEmail;
using Microsoft.Office.Interop.Outlook;
using Application = Microsoft.Office.Interop.Outlook.Application;
using Exception = System.Exception;

namespace Mitero.Services;

public class InspectorService : IInspectorService {
	private const string LogPrefix = "[InspectorService]";
	private readonly Application outlookApp;
	private readonly ILoggingService loggingService;
	private readonly IAttachmentService attachmentService;
	private readonly IRibbonService ribbonService;
	private readonly IDelayedActionService delayedActionService;
	private readonly IBannerService bannerService;
	private readonly ILifecycleService lifecycleService;
	/// <summary>
	/// Only one connection exists for all inspectors, so connecting a new mail item always drops
	/// the previous one first.
	/// </summary>
	private readonly ItemEventsClass itemEvents;

	public InspectorService(Application outlookApp, ILoggingService loggingService,
		IAttachmentService attachmentService, IRibbonService ribbonService, IDelayedActionService delayedActionService,
		IBannerService bannerService, ILifecycleService lifecycleService, IItemEventsClassFactory itemEventsClassFactory) {
		this.outlookApp = outlookApp;
		this.loggingService = loggingService;
		this.attachmentService = attachmentService;
		this.ribbonService = ribbonService;
		this.delayedActionService = delayedActionService;
		this.bannerService = bannerService;
		this.lifecycleService = lifecycleService;
		loggingService.Info($"{LogPrefix} Starting.");
		itemEvents = itemEventsClassFactory.CreateInstance(OutlookWindowType.Inspector);

		// When the add-in is disabled, the connection is removed so the last mail item stops
		// raising events.
		lifecycleService.AddinDisabled += LifecycleService_AddinDisabled;
	}

	private void LifecycleService_AddinDisabled(object sender, EventArgs e) {
		if (itemEvents.IsConnected) {
			loggingService.Info($"{LogPrefix} Removing ItemEvents connection.");
			itemEvents.RemoveConnection();
		}
	}

	/// <summary>
	/// Returns true only when the user is not logged in and no shell message exists; either one
	/// alone keeps the inspector handled.
	/// </summary>
	public bool ShouldIgnoreNewInspector(Inspector inspector) {
		var loginService = ServiceLocator.Current.GetInstance<ILoginService>();
		var shellMessageHelper = ServiceLocator.Current.GetInstance<IShellMessageHelper>();
		if (!loginService.LoggedIn && !shellMessageHelper.ShellMessageExists) {
			loggingService.Debug($"{LogPrefix} Not logged in; ignoring new inspector {inspector?.GetHashCode()} being opened");
			return true;
		}

		return false;
	}

	/// <summary>
	/// Marks an unsent mail item so later handlers can tell it was the first inspector opened;
	/// non-mail and sent items are left untouched.
	/// </summary>
	public void MarkAsNewInspector(Inspector inspector) {
		if (inspector == null) {
			throw new ArgumentNullException(nameof(inspector));
		}

		MailItem mailItem = null;

		try {
			loggingService.Debug($"{LogPrefix} {nameof(MarkAsNewInspector)} for inspector {inspector.GetHashCode()}");

			mailItem = inspector.CurrentItem as MailItem;

			// If mailItem is null, let the ActivateInspector event hanlder deal with 
			// this inspector
			if (mailItem == null || mailItem.Sent) {
				return;
			}

			// Set a flag in the main message to indicate that we've already seen it as 
			// the first OPENED inspector and we don't need to take any actions.
			mailItem.SetHandledInspectorCreationFlag();
		} catch (Exception ex) {
			loggingService.Error(ex, $"{LogPrefix} Error in {nameof(MarkAsNewInspector)} for Inspector {inspector.GetHashCode()}");
		} finally {
			ComObjectHelper.Release(mailItem);
		}
	}

	public void HandleNewInspector(Inspector inspector) {
		if (inspector == null) {
			throw new ArgumentNullException(nameof(inspector));
		}

		MailItem mailItem = null;

		try {
			mailItem = inspector.CurrentItem as MailItem;
			// If mailItem is null, let the ActivateInspector event hanlder deal with 
			// this inspector
			if (mailItem == null || mailItem.Sent) {
				return;
			}

			loggingService.Info($"{LogPrefix} New inspector {inspector.GetHashCode()} opened");

			// Share info from a shell message takes priority; attachment conversion runs only when
			// that returns null.
			var sendInfo = mailItem.LoadSendShareInfoFromShellMessage()
				?? attachmentService.TryConvertAttachments(mailItem);

			if (sendInfo != null) {
				// The banner insertion is not awaited, so its failures do not reach this handler's
				// catch block.
				bannerService.InsertBannerAsync(sendInfo, OutlookWindowType.Inspector).Forget();
			}
		} catch (Exception ex) {
			loggingService.Error(ex, $"{LogPrefix} Error in NewInspector {inspector.GetHashCode()} event handler");
		} finally {
			ComObjectHelper.Release(mailItem);
		}
	}

	/// <summary>
	/// Unlike the other handlers, this one does not release the mail item, which stays connected to
	/// itemEvents after it returns.
	/// </summary>
	public void HandleInspectorActivate(Inspector inspector) {
		MailItem mailItem = null;

		try {
			mailItem = inspector.CurrentItem as MailItem;
			if (mailItem == null) {
				return;
			}

			loggingService.Debug($"{LogPrefix} Handling inspector {inspector.GetHashCode()} activate");

			// Drop the old mailItem, replace (if required)
			if (itemEvents.IsConnected) {
				itemEvents.RemoveConnection();
			}

			itemEvents.ConnectTo(mailItem);

			// Check if the message originated from an encrypted email reply and
			// set the appropriate flags and restore banner.
			var encryptedEmailService = ServiceLocator.Current.GetInstance<IEncryptedEmailService>();

			// Both values are cleared before they are checked, so they apply to this activation
			// only; if just the URL was set, both are still cleared and nothing is marked.
			var encryptedReplyUrl = encryptedEmailService.NextMessageEncryptedReplyUrl;

			encryptedEmailService.NextMessageEncryptedReplyUrl = null;

			var encryptedReplyEntryId = encryptedEmailService.NextMessageEncryptedReplyEntryId;

			encryptedEmailService.NextMessageEncryptedReplyEntryId = null;

			if (encryptedReplyUrl != null && encryptedReplyEntryId != null) {
				loggingService.Info($"{LogPrefix} Detected reply to encrypted email.");

				mailItem.SetIsEncryptedProperty(true);
				mailItem.SetEncryptedReplyUrlProperty(encryptedReplyUrl.ToString());

				// Needed to prevent the HTML placeholder tag from not rendering correctly.
				mailItem.BodyFormat = OlBodyFormat.olFormatHTML;

				// The body is rewritten later, and only if a view model already exists for the
				// reply's entry id, can display, and has message content.
				delayedActionService.ExecuteWithContextAsync(OutlookWindowType.Inspector, m => {
					if (ServiceLocator.Current.ContainsCreated<IEncryptedEmailViewModel>(encryptedReplyEntryId)) {
						var vm = ServiceLocator
							.Current.GetInstance<IEncryptedEmailViewModel>(encryptedReplyEntryId);

						if (vm.CanDisplay && vm.MessageContent != null) {
							var originalBody = m.GetMailBody();

							var updatedBody = Mitero.EncryptedEmail.EncryptedEmailBanner.ReplaceBannerWithDecryptedContent(originalBody, vm.MessageContent);

							var updatedBodyWithImageTags = EncryptedEmailManager.ExtractAndEmbedInlineImages(m, updatedBody, OutlookWindowType.Inspector);

							m.SetMailBody(updatedBodyWithImageTags);
						}
					}
				});
			}

			// Sent items keep the event connection and reply handling above but skip all ribbon
			// updates.
			if (mailItem.Sent) {
				return;
			}

			ribbonService.RefreshInspectorRibbonEeControls(mailItem.GetIsEncryptedProperty(), mailItem.GetEncryptedReplyUrlProperty() != null);

			if (mailItem.GetIsEncryptedProperty()) {
				ribbonService.SetSendButtonText(inspector);
			}

			var sendInfo = mailItem.GetSendShareInfo();

			// If the original encrypted email message was opened for editing and the banner removed
			// then the restored shareinfo will be stale and need to be cleaned up.
			if (sendInfo != null && mailItem.HasBannerBeenRemoved(sendInfo.TempID)) {
				sendInfo.Clean(mailItem);
			}

			ribbonService.RefreshInspectorRibbonShareControls(mailItem);
		} catch (Exception ex) {
			loggingService.Error(ex, $"{LogPrefix} Error in InspectorActivate event handler.");
		}
	}

	/// <summary>
	/// Re-enables the convert button whenever an inspector loses focus while the add-in is enabled;
	/// failures are only logged at debug level.
	/// </summary>
	public void HandleInspectorDeactivate(Inspector inspector) {
		try {
			if (lifecycleService.AddinIsEnabled) {
				ribbonService.EnableInspectorConvertButton();
			}
		} catch (Exception ex) {
			loggingService.Debug(ex, $"{LogPrefix} Unable to enable inspector convert attachments button.");
		}
	}

	public void HandleInspectorClose(Inspector inspector) {
		if (inspector == null) {
			throw new ArgumentNullException(nameof(inspector));
		}

		// This runs before the login check, so the convert button is re-enabled even when nobody
		// is logged in.
		if (lifecycleService.AddinIsEnabled) {
			ribbonService.EnableInspectorConvertButton();
		}

		MailItem mailItem = null;

		try {
			var loginService = Ioc.ServiceLocator.GetInstance<ILoginService>();

			if (!loginService.LoggedIn) {
				loggingService.Debug($"{LogPrefix} Inspector {inspector.GetHashCode()} closed without user logged in");
				return;
			}

			// The shared connection is removed on any close once the user is logged in, whichever
			// inspector owns it.
			if (itemEvents != null && itemEvents.IsConnected) {
				itemEvents.RemoveConnection();
			}

			mailItem = inspector.CurrentItem as MailItem;
			if (mailItem == null) {
				loggingService.Debug($"{LogPrefix} Inspector {inspector.GetHashCode()} closed with null mail item");
				return;
			}

			// Check that mailItem is still alive, will throw COM exception if not
			try {
				// Reading Subject probes the COM object; any exception, including one from
				// clearing the send button text, is treated as a dead item and ends the handler.
				_ = mailItem.Subject;
				ribbonService.ClearSendButtonText(inspector);
			} catch {
				loggingService.Debug(
					$"{LogPrefix} Inspector {inspector.GetHashCode()} closed for non-alive MailItem");
				return;
			}

			// If the inspector closing is for a non-modal window that is being re-opened, just return.
			if (mailItem.IsReOpeningAsNonModal()) {
				mailItem.ClearReOpeningAsNonModalFlag();
				loggingService.Warn(
					$"{LogPrefix} Inspector {inspector.GetHashCode()} closed as part of re-opening non-modal window");
				return;
			}

			var allShareInfo = mailItem.GetShareInfoList();
			if (allShareInfo == null || !allShareInfo.Any()) {
				loggingService.Debug(
					$"{LogPrefix} Inspector {inspector.GetHashCode()} closed with no shareinfo objects");
				return;
			}

			// If inspector is currently being sent, do not clean up.
			if (allShareInfo.Any(s => s.Sending)) {
				loggingService.Debug(
					$"{LogPrefix} Inspector {inspector.GetHashCode()} closed with shareinfo objects in Sending state");
				return;
			}

			// If MailItem has an EntryID, it has been saved to a local folder, meaning it's either a saved
			// draft or is inside the SendMonitoring Inbox. Don't clean in either of these cases.
			// Drafts will clean when the message is saved but doesn't open in modal inspector,
			// the SendMonitoring Inbox item will be cleaned when the original item is sent. 
			if (!string.IsNullOrEmpty(mailItem.EntryID)) {
				loggingService.Debug(
					$"{LogPrefix} Inspector {inspector.GetHashCode()} closed with non-empty entry id for MailItem.EntryID={mailItem.EntryID}");
				return;
			}

			// Reached only when the user is logged in, the item is alive, not reopening, has share
			// info with none sending, and has no EntryID.
			allShareInfo.Clean(mailItem);
			loggingService.Debug($"{LogPrefix} Inspector {inspector.GetHashCode()} closed (cleaned all shareinfo objects)");
		} catch (Exception ex) {
			loggingService.Error(ex, $"{LogPrefix} Error in InspectorClose {inspector.GetHashCode()} event handler");
		} finally {
			ComObjectHelper.Release(mailItem);
		}
	}

	/// <summary>
	/// The order matters: the reopening flag is set before Close so HandleInspectorClose skips
	/// cleanup, and the item is saved to file before the discard-close drops it. With an active
	/// explorer it starts mailto:. Otherwise it runs CFSendTo.exe from the assembly folder, hidden
	/// and with "/w" plus this process id. It falls back to mailto: if that launch throws.
	/// </summary>
	private void OpenMessageInNonModalInspector(Inspector inspector, MailItem mailItem) {
		Explorer explorer = null;

		try {
			loggingService.Info(
				$"{LogPrefix} Modal inspector detected, saving item and opening a new inspector");

			mailItem.SetReOpeningAsNonModalFlag();
			SFShellMessage.SaveToFile(mailItem);
			inspector.Close(OlInspectorClose.olDiscard);

			explorer = outlookApp.ActiveExplorer();

			if (explorer != null) {
				var mailtoProcess = Process.Start("mailto:");

				if (mailtoProcess != null) {
					loggingService.Info($"{LogPrefix} mailto: process started");
				}
			} else {
				try {
					// CodeBase is a URI, so LocalPath turns it into a file-system path before
					// taking the directory.
					var assemblyDirectory = Path.GetDirectoryName(new Uri(Assembly.GetExecutingAssembly().CodeBase).LocalPath);
					var exePath = Path.Combine(assemblyDirectory, "CFSendTo.exe");

					var startInfo = new ProcessStartInfo(exePath, "/w " + Process.GetCurrentProcess().Id.ToString()) {
						WindowStyle = ProcessWindowStyle.Hidden
					};

					loggingService.Info($"{LogPrefix} Starting process: {exePath}");
					Process.Start(startInfo);
				} catch (Exception ex) {
					loggingService.Error(ex, $"{LogPrefix} Failed to start new mail process");
					// This fallback is outside the inner try, so if it throws, the outer catch
					// logs it.
					Process.Start("mailto:");
				}
			}
		} catch (Exception ex) {
			loggingService.Error(ex, $"{LogPrefix} {nameof(OpenMessageInNonModalInspector)} failed");
		} finally {
			ComObjectHelper.Release(explorer);
		}
	}

	/// <summary>
	/// Works on the active inspector's mail item, and does nothing if that is missing or not a mail
	/// item.
	/// </summary>
	public void ConvertAttachments() {
		Inspector inspector = null;
		MailItem mailItem = null;

		try {
			inspector = outlookApp.ActiveInspector();
			mailItem = inspector?.CurrentItem as MailItem;

			if (mailItem == null) {
				return;
			}

			loggingService.Info($"{LogPrefix} User selected convert all attachments from inspector");

			// A modal inspector is not converted in place; it is reopened, and the conversion
			// itself does not run in this call.
			if (mailItem.HasModalInspector()) {
				OpenMessageInNonModalInspector(inspector, mailItem);
				return;
			}

			attachmentService.ConvertAllAttachments(mailItem,OutlookWindowType.Inspector);
			ribbonService.RefreshInspectorRibbonShareControls(mailItem);
		} catch (Exception ex) {
			loggingService.Error(ex, $"{LogPrefix} ConvertAll Error");
			// Failures are logged and also shown to the user, with the exception text as the
			// support message.
			Messenger.Current.Send(new DisplayErrorNotificationMessage {
				UserMessage = Localization.Localized.ConvertAttachmentsFailed,
				SupportMessage = ex.Message,
				Window = OutlookWindowType.Inspector
			});
		} finally {
			ComObjectHelper.Release(inspector, mailItem);
		}
	}

	/// <summary>
	/// Removes any live connection before disposing, so the connected mail item no longer raises
	/// events.
	/// </summary>
	public void Stop() {
		loggingService.Info($"{LogPrefix} Stopping.");

		if (itemEvents.IsConnected) {
			itemEvents.RemoveConnection();
		}
		itemEvents.Dispose();
	}
}
