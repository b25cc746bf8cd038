using System;
using System.Runtime.InteropServices;
using System.Threading.Tasks;
using AddinExpress.MSO;
using Mitero.EncryptedEmail;
using Mitero.Extensions;
using Mitero.Helpers;
using Mitero.Mail;
using Mitero.Services.Banner;
using Mitero.Wpf.Dialogs.EncryptedEmail;
using Mitero.Wpf.Dialogs.MessageHeader;
using Microsoft.Office.Interop.Outlook;
using Application = Microsoft.Office.Interop.Outlook.Application;
using Exception = System.Exception;
using Timer = System.Timers.Timer;

namespace Mitero.Services;

/// <summary>
/// Tracks the email selected in the main Outlook window or its inline reply, keeps one item-event
/// connection to it and refreshes the header and encrypted-email form regions. Only one mail item
/// is connected at a time; each new item drops the previous connection first.
/// </summary>
public class ExplorerService : IExplorerService {
	private const string LogPrefix = "[ExplorerService]";
	private readonly ILoggingService loggingService;
	private readonly Application outlookApp;
	private readonly IRibbonService ribbonService;
	private readonly ISettingsProvider settingsProvider;
	private readonly IDelayedActionService delayedActionService;
	private readonly IBannerService bannerService;
	private readonly ILifecycleService lifecycleService;
	private readonly Timer selectionChangeTimer;
	private readonly ItemEventsClass itemEvents;
	private AddinExpress.OL.ADXOlFormsCollectionItem explorerHeaderItem;
	private AddinExpress.OL.ADXOlFormsCollectionItem explorerEncryptedEmailItem;

	public ExplorerService(Application outlookApp, ILoggingService loggingService, IRibbonService ribbonService,
		ISettingsProvider settingsProvider, IDelayedActionService delayedActionService,
		IBannerService bannerService, ILifecycleService lifecycleService) {
		this.loggingService = loggingService;
		this.outlookApp = outlookApp;
		this.ribbonService = ribbonService;
		this.settingsProvider = settingsProvider;
		this.delayedActionService = delayedActionService;
		this.bannerService = bannerService;
		this.lifecycleService = lifecycleService;
		loggingService.Info($"{LogPrefix} Starting.");

		// This timer is used to wait a short amount of time before processing a SelectionChange event.
		// This allows multiple SelectionChange events to be skipped over, so we don't process unnecessary selections.
		selectionChangeTimer = new Timer(100) { AutoReset = false };
		// The timer does not repeat, and each selection change restarts it, so only the last
		// change in a 100 ms burst is processed. Elapsed runs on a timer thread, so the work is
		// passed to the delayed action service.
		selectionChangeTimer.Elapsed += (s, e) => { delayedActionService.ExecuteAsync(ProcessSelectedItem); };

		var addin = ADXAddinModule.CurrentInstance as AddinModule;

		itemEvents = new ItemEventsClass(addin, OutlookWindowType.Explorer);

		explorerHeaderItem = addin.MessageHeaderFormRegionItemExplorer;
		explorerEncryptedEmailItem = addin.EncryptedEmailFormRegionItemExplorer;

		var loginService = ServiceLocator.Current.GetInstance<ILoginService>();
		// A successful login re-runs selection processing, so the item already selected before
		// login gets its form regions and events.
		loginService.LoginFinished += LoginService_LoginFinished;

		lifecycleService.AddinDisabled += LifecycleService_AddinDisabled;
	}

	private void LoginService_LoginFinished(object sender, LoginFinishedEventArgs e) {
		if (e.Success) {
			HandleExplorerSelectionChanged();
		}
	}

	private void LifecycleService_AddinDisabled(object sender, EventArgs e) {
		if (itemEvents.IsConnected) {
			loggingService.Info($"{LogPrefix} Removing ItemEvents connection.");
			itemEvents.RemoveConnection();
		}
	}

	public void HandleExplorerSelectionChanged() {
		// Stop then Start restarts the 100 ms wait from zero, which is what drops earlier
		// selections in a burst.
		if (selectionChangeTimer != null) {
			selectionChangeTimer.Stop();
			selectionChangeTimer.Start();
		}
	}

	private void ProcessSelectedItem() {
		Explorer explorer = null;
		Microsoft.Office.Interop.Outlook.Folder currentFolder = null;
		Selection sel = null;
		object selectedItem = null;
		MailItem mailItem = null;

		try {
			loggingService.Debug($"{LogPrefix} Handling Explorer Selection Changed");

			explorer = outlookApp.ActiveExplorer();

			// Hide the form regions whenever the selection changes, they
			// will be displayed when the new selection is processed.
			var messageHeaderHost = explorerHeaderItem.GetForm(explorer) as MessageHeaderFormRegionHost;
			// The hosts are hidden before the early returns below, so no selection, several
			// selections or a non-mail item leave them hidden.
			if (messageHeaderHost != null) {
				messageHeaderHost.Hide();
			}

			var encryptedEmailHost = explorerEncryptedEmailItem.GetForm(explorer) as EncryptedEmailFormRegionHost;
			if (encryptedEmailHost != null) {
				encryptedEmailHost.Hide();
			}

			// While an inline response is open, the selection is left alone; the inline reply is
			// handled by HandleInlineResponseOpened.
			if (explorer == null || explorer.HasActiveInlineResponse()) {
				return;
			}

			currentFolder = explorer.CurrentFolder as Microsoft.Office.Interop.Outlook.Folder;

			// Web-view folders and the Outbox are skipped.
			if (currentFolder == null || currentFolder.WebViewOn ||
				currentFolder.IsSameFolderAs(OlDefaultFolders.olFolderOutbox)) {
				return;
			}

			try {
				sel = explorer.Selection;
			} catch (Exception ex) {
				loggingService.Error(ex, $"{LogPrefix} Unable to access Explorer.Selection.");
			}

			// Keep the common paths fast, if we have no selection, or multiple selections there is
			// nothing more to do here.
			if (sel == null || sel.Count != 1) {
				return;
			}

			// Outlook collections are 1-based, so index 1 is the only selected item.
			selectedItem = sel[1];

			mailItem = selectedItem as MailItem;

			// returned object is not a mailitem
			if (mailItem == null) {
				// A non-mail item is released here because nothing else keeps it.
				ComObjectHelper.Release(selectedItem);
				return;
			}

			// Drop the old mailItem, replace (if required)
			if (itemEvents.IsConnected) {
				itemEvents.RemoveConnection();
			}

			itemEvents.ConnectTo(mailItem);

			// The message class is set from the headers before the form regions read the item.
			mailItem.SetMessageClassFromHeaders();
			messageHeaderHost?.RefreshViewModel(mailItem);
			encryptedEmailHost?.RefreshViewModel(mailItem);
		} catch (Exception ex) {
			loggingService.Error(ex, $"{LogPrefix} Error in explorer selection changed event handler");
		} finally {
			// The selected item is not released here, let the GC handle it.
			ComObjectHelper.Release(explorer, currentFolder, sel);
		}
	}

	private void HandleInlineResponseActive(MailItem mailItem) {
		try {
			if (mailItem == null) {
				return;
			}

			var sendInfo = ServiceLocator.Current.GetInstance<IAttachmentService>().TryConvertAttachments(mailItem);
			if (sendInfo != null) {
				bannerService.InsertBannerAsync(sendInfo, OutlookWindowType.Explorer).Forget();
			}
		} catch (Exception ex) {
			// Just eat error here, user will just not see Convert prompt
			loggingService.Error(ex, $"{LogPrefix} Error in handling convert attachments for Inline Response");
		}
	}

	/// <summary>
	/// Runs only after a successful login, switches item events to the inline reply, marks it as a
	/// reply to an encrypted message when one is pending, and refreshes the inline ribbon and send
	/// button.
	/// </summary>
	public async Task HandleInlineResponseOpened(MailItem mailItem) {
		if (mailItem == null || !await ServiceLocator.Current.GetInstance<ILoginService>().LogIn().ContinueOnUIThread()) {
			return;
		}

		loggingService.Debug($"{LogPrefix} Inline response opened for MailItem.EntryID={mailItem.EntryID}");

		// Check for inline attachment and then disconnect whatever item events was 
		// connected to and re-connect with an item event for this new inline item
		HandleInlineResponseActive(mailItem);

		// Drop the old mailItem, replace (if required)
		if (itemEvents.IsConnected) {
			itemEvents.RemoveConnection();
		}

		// Since inline responses aren't saved, we must ensure it's cast
		// correctly otherwise there might be an invalid cast exception since it's considered as a RDO mail item.
		IntPtr unkMailItem = Marshal.GetIUnknownForObject(mailItem);
		Marshal.AddRef(unkMailItem);
		var inlineMailItem = Marshal.GetObjectForIUnknown(unkMailItem);
		Marshal.Release(unkMailItem);
		Marshal.Release(unkMailItem);

		itemEvents.ConnectTo(inlineMailItem as MailItem);

		// Check if the message originated from an encrypted email reply and
		// set the appropriate flags and restore banner.
		var encryptedEmailService = ServiceLocator.Current.GetInstance<IEncryptedEmailService>();

		var encryptedReplyUrl = encryptedEmailService.NextMessageEncryptedReplyUrl;

		// The pending reply URL and entry id are cleared as soon as they are read, so they apply
		// to this message only, even when only one of them is set.
		encryptedEmailService.NextMessageEncryptedReplyUrl = null;

		var encryptedReplyEntryId = encryptedEmailService.NextMessageEncryptedReplyEntryId;

		encryptedEmailService.NextMessageEncryptedReplyEntryId = null;

		if (encryptedReplyUrl != null && encryptedReplyEntryId != null) {
			mailItem.SetIsEncryptedProperty(true);
			mailItem.SetEncryptedReplyUrlProperty(encryptedReplyUrl.ToString());

			// Needed to prevent the HTML placeholder tag from not rendering correctly.
			mailItem.BodyFormat = OlBodyFormat.olFormatHTML;

			delayedActionService.ExecuteWithContextAsync(OutlookWindowType.Explorer, m => {
				// The decrypted content is only inserted if the view model for the original
				// message already exists and can show its content; otherwise the banner stays
				// unchanged.
				if (ServiceLocator.Current.ContainsCreated<Mitero.Wpf.ViewModels.EncryptedEmail.IEncryptedEmailViewModel>(encryptedReplyEntryId)) {
					var vm = ServiceLocator
						.Current.GetInstance<Mitero.Wpf.ViewModels.EncryptedEmail.IEncryptedEmailViewModel>(encryptedReplyEntryId);

					if (vm.CanDisplay && vm.MessageContent != null) {
						var originalBody = m.GetMailBody();

						var updatedBody =
							Mitero.EncryptedEmail.EncryptedEmailBanner.ReplaceBannerWithDecryptedContent(originalBody, vm.MessageContent);

						var updatedBodyWithImageTags = EncryptedEmailManager.ExtractAndEmbedInlineImages(m, updatedBody, OutlookWindowType.Explorer);
						m.SetMailBody(updatedBodyWithImageTags);
					}
				}
			}).Forget();
		}

		var sendInfo = mailItem.GetSendShareInfo();

		// If the original encrypted email message was opened for editing and the banner removed
		// then the restored shareinfo will be stale and need to be cleaned up.
		if (sendInfo != null && mailItem.HasBannerBeenRemoved(sendInfo.TempID)) {
			sendInfo.Clean(mailItem);
			sendInfo = null;
		}

		ribbonService.RefreshInlineResponseRibbonControls(mailItem);
		ribbonService.RefreshInlineResponseRibbonEeControls(mailItem.GetIsEncryptedProperty(), mailItem.GetEncryptedReplyUrlProperty() != null);

		Explorer explorer = null;
		try {
			explorer = outlookApp.ActiveExplorer();

			// The send button text follows the encrypted flag on each open, so a plain reply
			// clears text left from an earlier encrypted one.
			if (mailItem.GetIsEncryptedProperty()) {
				ribbonService.SetSendButtonText(explorer);
			} else {
				ribbonService.ClearSendButtonText(explorer);
			}
		} finally {
			ComObjectHelper.Release(explorer);
		}
	}

	public void HandleInlineResponseClosed() {
		if (itemEvents.IsConnected) {
			itemEvents.RemoveConnection();
		}
	}

	public int OpenExplorerCount {
		get {
			var count = 0;
			Explorers explorers = null;
			try {
				explorers = outlookApp?.Explorers;
				// The count is -1 when there is no application or Explorers collection, and 0 when
				// reading it throws.
				count = explorers != null ? explorers.Count : -1;
			} catch (Exception ex) {
				loggingService.Error(ex, $"{LogPrefix} Unable to get open explorer count.");
			} finally {
				ComObjectHelper.Release(explorers);
			}

			return count;
		}
	}

	public void HandleExplorerOpen() {
		loggingService.Info($"{LogPrefix} Explorer opening. {OpenExplorerCount} explorers currently open.");
	}

	public void HandleExplorerClose() {
		loggingService.Info($"{LogPrefix} Explorer closing. {OpenExplorerCount} explorers remain open.");
	}

	public void ConvertAttachments() {
		Explorer explorer = null;
		MailItem mailItem = null;

		try {
			explorer = outlookApp.ActiveExplorer();
			// Only an active inline response is converted; without one the method returns.
			mailItem = explorer?.ActiveInlineResponse();

			if (mailItem == null) {
				return;
			}

			loggingService.Info($"{LogPrefix} User selected convert all attachments on inline response");
			ServiceLocator.Current.GetInstance<IAttachmentService>().ConvertAllAttachments(mailItem,OutlookWindowType.Explorer);
			ribbonService.RefreshInlineResponseRibbonControls(mailItem);
		} catch (Exception ex) {
			loggingService.Error(ex, $"{LogPrefix} Unable to convert attachments.");
			// The user gets a localized error with the exception text as support detail; the
			// exception is not rethrown.
			Messenger.Current.Send(new Mitero.Messages.DisplayErrorNotificationMessage {
				UserMessage = Localization.Localized.ConvertAttachmentsFailed,
				SupportMessage = ex.Message,
				Window = OutlookWindowType.Explorer
			});
		} finally {
			ComObjectHelper.Release(explorer, mailItem);
		}
	}

	public void Stop() {
		loggingService.Info($"{LogPrefix} Stopping.");
		// The timer is stopped before disposing it, so no pending Elapsed starts new work during
		// shutdown.
		selectionChangeTimer?.Stop();
		selectionChangeTimer?.Dispose();

		if (itemEvents.IsConnected) {
			itemEvents.RemoveConnection();
		}

		itemEvents.Dispose();
	}
}
