using AddinExpress.MSO;
using Mitero.Banner;
using Mitero.EncryptedEmail;
using Mitero.Extensions;
using Mitero.Helpers;
using static Mitero.Ioc;
using Mitero.Localization;
using Mitero.Mail;
using Mitero.Messages;
using Mitero.Services.Analytics;
using Mitero.Services.Analytics.Events;
using Mitero.Services.Banner;
using Mitero.Services.Connection;
using Mitero.ShareInfo;
using Mitero.Utility;
using Mitero.Wpf.Dialogs.AttachmentConversion;
using Mitero.Wpf.Dialogs.CustomShareOptions;
using Mitero.Wpf.Dialogs.ItemBrowser;
using Mitero.Wpf.Dialogs.MessageBox;
using Mitero.Wpf.Dialogs.ShareLatestInfo;
using Mitero.Wpf.Models;
using Mitero.Wpf.ViewModels.MessageBox;
using Microsoft.Office.Interop.Outlook;
using ShareFile.Api.Client;
using ShareFile.Api.Client.Models;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using System.Timers;
using System.Windows.Forms;
using Exception = System.Exception;
using Math = System.Math;
using Timer = System.Timers.Timer;

namespace Mitero.Services
{
	/// <summary>
	/// Turns Outlook attachments into share links. It debounces Outlook attachment events, shows
	/// zone or connector warnings, and drives the ribbon actions that add local or ShareFile files
	/// and insert the link banner.
	/// </summary>
	public class AttachmentService : IAttachmentService
	{
		private const int AttachmentProcessingDelayMs = 1000;
		private const int WarningTimerDelayMs = 1000;
		private const string LogPrefix = "[AttachmentService]";
		private readonly Microsoft.Office.Interop.Outlook.Application outlookApp;
		private readonly ILoggingService loggingService;
		private readonly IRibbonService ribbonService;
		private readonly ISettingsProvider settingsProvider;
		private readonly ILoginService loginService;
		private readonly IDelayedActionService delayedActionService;
		private readonly IConnectionService connectionService;
		private readonly IBannerService bannerService;
		private readonly IWindowManager windowManager;
		private readonly IRegistryService registryService;
		private readonly Timer DelayedAttachmentProcessingTimer;
		private readonly Timer DelayedConnectorWarningTimer;
		private readonly Timer DelayedZoneWarningTimer;
		private readonly IAnalyticsService analyticsService;
		private Microsoft.Office.Interop.Outlook.Inspector ActiveAttachmentInspector;
		private OutlookWindowType? AttachmentsInProgressWindowType;

		private volatile bool AddOutlookAttachmentsInProgress;

		public AttachmentService(Microsoft.Office.Interop.Outlook.Application outlookApp, 
			ILoggingService loggingService, 
			IRibbonService ribbonService, 
			ISettingsProvider settingsProvider,
			ILoginService loginService,
			IDelayedActionService delayedActionService,
			IConnectionService connectionService,
			IBannerService bannerService,
			IWindowManager windowManager,
			IRegistryService registryService,
			IAnalyticsService analyticsService)
		{
			this.outlookApp = outlookApp;
			this.loggingService = loggingService;
			this.ribbonService = ribbonService;
			this.settingsProvider = settingsProvider;
			this.loginService = loginService;
			this.delayedActionService = delayedActionService;
			this.connectionService = connectionService;
			this.bannerService = bannerService;
			this.windowManager = windowManager;
			this.registryService = registryService;

			// System.Timers.Timer raises Elapsed on a thread-pool thread, so every handler hands
			// its work to delayedActionService rather than touching Outlook COM objects directly.
			// AutoReset is false, so each Start fires at most once.
			DelayedAttachmentProcessingTimer = new Timer
			{
				Interval = AttachmentProcessingDelayMs,
				AutoReset = false,
				Enabled = false
			};
			DelayedAttachmentProcessingTimer.Elapsed += DelayedAttachmentProcessingTimer_Elapsed;

			DelayedConnectorWarningTimer = new Timer
			{
				Interval = WarningTimerDelayMs,
				AutoReset = false,
				Enabled = false
			};
			DelayedConnectorWarningTimer.Elapsed += DelayedConnectorWarningTimer_Elapsed;

			DelayedZoneWarningTimer = new Timer
			{
				Interval = WarningTimerDelayMs,
				AutoReset = false,
				Enabled = false
			};
			DelayedZoneWarningTimer.Elapsed += DelayedZoneWarningTimer_Elapsed;

			this.analyticsService = analyticsService;
		}

		private void DelayedConnectorWarningTimer_Elapsed(object sender, ElapsedEventArgs e)
		{
			delayedActionService.ExecuteAsync(() =>
			{
				var owner = outlookApp.ActiveWindow();
				try
				{
					var dialogHost = new MessageBoxHost(new MessageBoxViewModel
					{
						MessageHeaderText = Localized.ConnectorShareGenericErrorTitle,
						MessageText = Localized.ConnectorAndAltZoneProviderError,
						MessageIcon = MessageBoxIconType.WarningOrange,
						LinkText = Localized.ClickHereForMoreInformation,
						LinkUrl = "https://docs.sharefile.com/en-us/sharefile/sharefile-app/sharefile-for-outlook"
					});
					dialogHost.Text = Localized.ConnectorShareGenericErrorTitle;
					dialogHost.ShowDialog(new OutlookWin32Window(owner));
				}
				finally
				{
					ComObjectHelper.Release(owner);
				}
			});
		}

		private void DelayedZoneWarningTimer_Elapsed(object sender, ElapsedEventArgs e)
		{
			delayedActionService.ExecuteAsync(() =>
			{
				var owner = outlookApp.ActiveWindow();

				try
				{
					var dialogHost = new MessageBoxHost(new MessageBoxViewModel
					{
						MessageText = Localized.FilesInMultipleZonesPC,
						MessageIcon = MessageBoxIconType.WarningOrange,
					});
					dialogHost.Text = Localized.FilesInMultipleZonesTitle;
					dialogHost.ShowDialog(new OutlookWin32Window(owner));
				}
				finally
				{
					ComObjectHelper.Release(owner);
				}
			});
		}

		public bool HandleOutlookAttachmentAddedEvent(MailItem mailItem, Microsoft.Office.Interop.Outlook.Attachment attachment, OutlookWindowType windowType)
		{
			// Returning false lets Outlook continue its normal handling of the attachment. A true
			// return is used only when this service has taken over, as with a pending warning or
			// an event from a different tracked inspector.
			if ((mailItem == null) || (attachment == null) || !settingsProvider.ShareFileSettings.User.CanUseFileBox.GetValueOrDefault() || mailItem.IsEmbeddedImage(attachment))
			{
				// If no mailitem, no attachment, can't send or embedded image, don't start the timer			
				return false;
			}

			//SF plugin insert operation is triggered by the AttachmentAdd event, that means we are in the process of processing this MailItem.
			//This is used to select the method called when processing completes that can handle different processing for Inline response vs Inspector.
			if (!AttachmentsInProgressWindowType.HasValue)
			{
				// Only the first event of a batch sets the window type, and the elapsed handler
				// clears it in its finally block. A later event from another window type in the
				// same batch does not change which path processes it.
				AttachmentsInProgressWindowType = windowType;
			}

			var sendInfo = mailItem.GetSendShareInfo();

			if ((sendInfo != null) && sendInfo.HasZoneViolation())
			{
				// Stop then Start restarts the one-second countdown, so a burst of attachment
				// events produces a single warning dialog once the events go quiet.
				DelayedZoneWarningTimer.Stop();
				DelayedZoneWarningTimer.Start();
				return true;
			}

			if ((sendInfo != null) && sendInfo.HasConnectorFiles)
			{
				// Same debounce as the zone warning: repeated connector detections collapse into
				// one dialog shown after the last event.
				DelayedConnectorWarningTimer.Stop();
				DelayedConnectorWarningTimer.Start();
				return true;
			}

			//If on an inspector, track a specific inspector window so we don't accidentally insert attachments in a different window.
			//Only set this initially when there is no reference set, so that operations like forward/reply don't reset our tracked window.
			if (windowType == OutlookWindowType.Inspector)
			{
				var activeInspector = outlookApp.ActiveInspector();

				//If outlook returns null, that means the inspector operation has closed, stop processing.
				if (activeInspector == null)
				{
					return false;
				}

				// An attachment event from an inspector other than the one already tracked returns
				// true. It does not restart the timer, so processing stays bound to the first
				// inspector.
				if (ActiveAttachmentInspector != null && activeInspector != ActiveAttachmentInspector)
				{
					return true;
				}

				// The tracked inspector is set only when none is held or it is the same one. It is
				// cleared after the delayed processing runs.
				ActiveAttachmentInspector = activeInspector;
			}

			// Restarting the timer on every added attachment means processing runs once, one
			// second after the last attachment in a batch arrives, not once per attachment.
			DelayedAttachmentProcessingTimer.Stop();
			DelayedAttachmentProcessingTimer.Start();

			loggingService.Info($"{LogPrefix} Outlook attachment added to MailItem, delayed processing triggered");

			return false;
		}

		/// <summary>
		/// Runs after the debounce delay. It finds the mail item in the tracked inspector or the
		/// inline response, converts or saves attachments, restores the cursor, inserts the banner
		/// and refreshes the ribbon. Window type and tracked inspector are always reset at the end,
		/// including on early return.
		/// </summary>
		private void DelayedAttachmentProcessingTimer_Elapsed(object sender, ElapsedEventArgs e)
		{
			delayedActionService.ExecuteAsync(() =>
			{
				loggingService.Info($"{LogPrefix} Begin delayed Outlook attachment added processing for MailItem in {AttachmentsInProgressWindowType.ToString()}");
				Microsoft.Office.Interop.Outlook.Explorer explorer = null;
				Microsoft.Office.Interop.Outlook.Inspector inspector = null;
				Microsoft.Office.Interop.Outlook.Inspectors inspectors = null;
				MailItem mailItem = null;

				//First check our global concurrency flag, if set ignore processing on this timer
				if (AddOutlookAttachmentsInProgress)
				{
					loggingService.Warn($"{LogPrefix} Canceling attachment processing due to processing in progress on another MailItem.");
					return;
				}

				try
				{	
					//Inspector Window processing
					if (AttachmentsInProgressWindowType.Value == OutlookWindowType.Inspector)
					{
						try
						{
							inspector = outlookApp.ActiveInspector();
							mailItem = inspector?.CurrentItem as MailItem;

							if (inspector == null)
							{
								loggingService.Error($"{LogPrefix} Unable to get active inspector while processing attachments for Inspector window.");
								return;
							}
							
							//Found that in some cases the inspector window still gets switched by the Outlook, so now using the tracked inspector window
							if (inspector != ActiveAttachmentInspector)
							{
								// Looks through all open inspectors for the tracked one. Every
								// non-matching inspector reference is released as it is passed
								// over, and the active one is released when the tracked one
								// replaces it.
								inspectors = outlookApp.Inspectors;
								foreach (Microsoft.Office.Interop.Outlook.Inspector innerInspector in inspectors)
								{
									if (innerInspector == ActiveAttachmentInspector)
									{
										ComObjectHelper.Release(inspector, mailItem);
										inspector = innerInspector;
										mailItem = inspector.CurrentItem as MailItem;
										inspector.Display();
										break;
									}

									//Release original refer that we are overwriting
									ComObjectHelper.Release(innerInspector);
								}

								// If the tracked inspector is no longer open, nothing is
								// processed. Otherwise the attachments could land in a different
								// window.
								if (inspector != ActiveAttachmentInspector)
								{
									loggingService.Error($"{LogPrefix} Unable to find the inspector window associated with active attachment processing timer.");
									return;
								}
							}
						}
						catch (Exception ex)
						{
							loggingService.Error(ex, $"{LogPrefix} Unable to process inspectors.");
						}
						finally
						{
							// The tracked inspector reference is released here whether or not it
							// was found. The variable inspector may still point to the same object
							// and is released again in the outer finally.
							ComObjectHelper.Release(ActiveAttachmentInspector);
							ActiveAttachmentInspector = null;
						}
					}
					//Explorer Window processing
					else
					{
						/*
						 * NOTE this logic path is probably 99% just to support inline responses, however the plug-in does also allow attaching to standard
						 * emails in the Messages folder, and that also processes through this code path. Unfortunately, outlook doesn't generate a
						 * unique event pair/type for inserting attachments on message inline responses compared to creating a new email. This is the reason
						 * why this logic path is so convoluted. To make sure things are referenced correctly, we are passing in the MailItem instance that
						 * we got during the AttachmentAdd event, and only processing it if that instance is still the inline response.
						 */
						explorer = outlookApp.ActiveExplorer();
						mailItem = explorer?.ActiveInlineResponse();
					}

					if (mailItem == null)
					{
						loggingService.Error($"{LogPrefix} Unable to get MailItem from active {AttachmentsInProgressWindowType.ToString()}");
						return;
					}

					//If the cursor position in outlook isn't restored, then the user can be typed mid-way through attachment insertion and end up with
					//the content inserted mid-way through the html tags. This checks the position before doing the attachment processing and restores it after.
					var currentCursorPosition = 1;
					if (!settingsProvider.OutlookSettings.UseBanner.Value)
					{
						currentCursorPosition = mailItem.GetInsertionPoint(AttachmentsInProgressWindowType.Value);
					}

					SendShareInfo sendInfo = mailItem.GetSendShareInfo();

					//Handle a scenario where the banner has been removed from the message on delayed operation
					if (sendInfo != null && mailItem.HasBannerBeenRemoved(sendInfo.TempID))
					{
						sendInfo.Clean(mailItem);
						sendInfo = null;
					}

					//Save any attachments that might be in the add-ins temp folder, this is done on a delay so that Outlook file operations can complete
					if (sendInfo != null)
					{
						sendInfo.SaveAttachments(mailItem);
					}
					//If the SendInfo is null, that means we are processing this message for the first time. If we have existing attachments, prompt the user with a dialog,
					//otherwise just continue with processing.
					else
					{
						// Only a message with no share state yet goes through the auto-convert
						// rules. It can still return null, which leaves the attachments as
						// ordinary Outlook attachments.
						sendInfo = TryConvertAttachments(mailItem);
					}

					if (sendInfo != null)
					{
						if (!settingsProvider.OutlookSettings.UseBanner.Value)
						{
							//If we did make a banner, hihgo priority is keeping the banner in place, secondary priority is restoring the users cursor position
							//(which would normally be were the banner is inserted). If we have a 0 value, this setting is disabled, do not mess with cursor position.
							mailItem.SetInsertionPoint(currentCursorPosition, AttachmentsInProgressWindowType.Value);
						}
						
						//Leave this here so that the banner generation can happen after all attachments are processed, it will then
						//detect the embedded SharFile sendinfo that was saved earlier in SaveAttachments.
						bannerService.InsertBannerAsync(sendInfo, AttachmentsInProgressWindowType.Value).Forget();

						//Either restore cursor or banner instead mechanism, based on UseBanner setting
						if (!settingsProvider.OutlookSettings.UseBanner.Value)
						{
							// Rewriting the body with its own content and then setting the cursor
							// again runs later, in the window's context, after the banner insert
							// has changed the body.
							var processingWindowType = AttachmentsInProgressWindowType.Value;
							delayedActionService.ExecuteWithContextAsync(processingWindowType, m =>
							{
								m.SetMailBody(m.GetMailBody());
								m.SetInsertionPoint(currentCursorPosition, processingWindowType);
							});
						}
					}

					//Update the ribbon state
					if (AttachmentsInProgressWindowType == OutlookWindowType.Inspector)
					{
						ribbonService.RefreshInspectorRibbonShareControls(mailItem);
					}
					else
					{
						ribbonService.RefreshInlineResponseRibbonControls(mailItem);
					}
				}
				catch (Exception ex)
				{
					loggingService.Error(ex, $"{LogPrefix} Delayed Outlook attachment added processing error.");
					// Failures are shown to the user as a notification rather than thrown, because
					// this runs from a timer callback with no caller to catch them.
					Messenger.Current.Send(new DisplayErrorNotificationMessage
					{
						UserMessage = Localized.ConvertAttachmentsFailed,
						SupportMessage = ex.Message,
						Window = AttachmentsInProgressWindowType.Value
					});
				}
				finally
				{
					ComObjectHelper.Release( explorer, inspector, inspectors, mailItem );
					AttachmentsInProgressWindowType = null;
					ActiveAttachmentInspector = null;
				}
			});
		}

		/// <summary>
		/// Returns share state only when conversion happens, meaning the mail is encrypted or the
		/// total size is over the threshold and auto-convert or encryption allows it. A null return
		/// means the files stay as normal attachments. localFilePaths are counted toward the size
		/// and added as local files alongside the existing attachments.
		/// </summary>
		public SendShareInfo TryConvertAttachments(MailItem mailItem, IEnumerable<string> localFilePaths = null)
		{
			// Returns null while another mail item is being filled by AddOutlookAttachments, so
			// its files are not converted by mistake.
			if (mailItem == null || AddOutlookAttachmentsInProgress)
			{
				//If processing is already in progress on another MailItem, send email without conversion.
				return null;
			}
			loggingService.Debug($"{LogPrefix} Attempting to convert attachments.");

			var isEncrypted = EncryptedEmail.EncryptedEmailManager.GetIsEncryptedProperty(mailItem);

			if (!settingsProvider.OutlookSettings.AutoConvert.Value && !isEncrypted)
			{
				loggingService.Info($"{LogPrefix} Skipping attachment convert (autoConvert={settingsProvider.OutlookSettings.AutoConvert.Value}, isEncrypted={isEncrypted})");
				return null;
			}

			if (localFilePaths == null)
			{
				localFilePaths = new List<string>();
			}

			if (!localFilePaths.Any() && mailItem.ValidAttachmentCount() < 1)
			{
				loggingService.Debug($"{LogPrefix} Skipping attachment conversion, no attachments to convert!");
				return null;
			}

			// Total size in bytes of the current attachments plus the local files not yet
			// attached.
			var attachmentsSize = mailItem.SumAttachmentSizes() + FileHelper.SumFileSizes(localFilePaths);

			// Only show the dialog if auto-convert is available (registry + global flag)
			bool canConfigureConversion = settingsProvider.OutlookSettings.AutoConvert.CanConfigure && settingsProvider.OutlookSettings.ConvertAboveMBs.CanConfigure;

			// The one-time conversion dialog appears only when the size crosses the threshold and
			// both settings can be configured. The registry flag decides whether it is shown.
			if (IsAttachmentsSizeGreaterThanThreshold(attachmentsSize) && canConfigureConversion && registryService.CanDisplayAttachmentConversionDialog)
			{
				new AttachmentConversionHost().ShowDialog();
				registryService.CanDisplayAttachmentConversionDialog = true;
			}

			// Don't automatically convert attachments if the threshold setting isn't met
			if (!settingsProvider.OutlookSettings.AutoConvert.Value && !isEncrypted)
			{
				loggingService.Info($"{LogPrefix} Skipping attachment convert (autoConvert={settingsProvider.OutlookSettings.AutoConvert.Value}, isEncrypted={isEncrypted})");
				return null;
			}

			// Encrypted emails should always be converted. Conversion to ShareFile links are not optional on the server side.
			if (isEncrypted || IsAttachmentsSizeGreaterThanThreshold(attachmentsSize))
			{
				//If we are automatically converting attachments based on sizes/options from setup page and not because the outlook user clicked on a SF ribbon element,
				//then send with minimal options
				var sendInfo = new SendShareInfo(isEncrypted ? mailItem.GetEncryptedShareOptions() : ShareOptions.DefaultForSend);

				sendInfo.SaveAttachments(mailItem);
				sendInfo.AddLocalFiles(localFilePaths);
				sendInfo.Save(mailItem);

				// The cast to int truncates a fractional megabyte threshold before it is logged.
				SendEventToPendoForConvert(true, (int)settingsProvider.OutlookSettings.ConvertAboveMBs.Value);

				return sendInfo;
			}

			loggingService.Info($"{LogPrefix} Skipping conversion - sum of file sizes under {settingsProvider.OutlookSettings.ConvertAboveMBs.Value} MB threshold.");
			return null;
		}

		private bool IsAttachmentsSizeGreaterThanThreshold(long attachmentsSize)
		{
			// The threshold in megabytes is turned into bytes. For example, a value of 10 gives 10
			// × 1024² = 10,485,760, and a total must be strictly greater than that to convert. The
			// int cast drops any fractional part first.
			return attachmentsSize > (int)settingsProvider.OutlookSettings.ConvertAboveMBs.Value * Math.Pow(1024, 2); // convert threshold number to bytes
		}

		/* This overload is currently used when adding outlook attachments from the desktop */
		public void AddOutlookAttachments(MailItem mailItem, IEnumerable<string> localFilePaths, OutlookWindowType windowType)
		{
			if (mailItem == null)
			{
				throw new ArgumentNullException(nameof(mailItem));
			}
			if (localFilePaths == null)
			{
				throw new ArgumentNullException(nameof(localFilePaths));
			}
			if (!localFilePaths.Any())
			{
				loggingService.Info($"{LogPrefix} AddOutlookAttachments called with empty file list");
				return;
			}

			loggingService.Info($"{LogPrefix} Adding {localFilePaths.Count()} local files as Outlook attachments");

			Microsoft.Office.Interop.Outlook.Attachments attachments = null;
			try
			{
				// Raised before the first Add and always cleared in finally, so the attachment
				// events these adds trigger are not converted again.
				AddOutlookAttachmentsInProgress = true;
				var insertionPoint = mailItem.GetInsertionPoint(windowType);
				attachments = mailItem.Attachments;
				foreach (var filePath in localFilePaths)
				{

					var fileName = string.Empty;
					try
					{
						// Keep same behaviour as Outlook UI
						fileName = System.IO.Path.GetFileName(filePath);
					}
					catch (ArgumentException ex)
					{
						loggingService.Warn(ex, $"{LogPrefix} Error setting attachment display name");
					}

					Microsoft.Office.Interop.Outlook.Attachment attachment = null;
					try
					{
						attachment = attachments.Add(filePath, Microsoft.Office.Interop.Outlook.OlAttachmentType.olByValue, insertionPoint, fileName);
						// The cursor is put back to the same point after each add, so every file
						// is inserted at the original position.
						mailItem.SetInsertionPoint(insertionPoint, windowType);
					}
					catch (Exception ex)
					{
						loggingService.Error(ex, $"{LogPrefix} Error adding Outlook attachment");
					}
					finally
					{
						ComObjectHelper.Release(attachment);
						attachment = null;
					}
				}
			}
			catch (Exception ex)
			{
				loggingService.Error(ex, $"{LogPrefix} Error adding Outlook attachment");
			}
			finally
			{
				ComObjectHelper.Release(attachments);
				AddOutlookAttachmentsInProgress = false;
			}
		}

		/// <summary>
		/// Ribbon action for attaching local disk files as share links. It requires File Box. It
		/// blocks when the message already has a zone violation or connector files, and can ask for
		/// per-message options, which need an online login.
		/// </summary>
		public async Task SelectLocalFilesAsync(OutlookWindowType windowType, bool promptForOptions = false)
		{
			Microsoft.Office.Interop.Outlook.Explorer explorer = null;
			Microsoft.Office.Interop.Outlook.Inspector inspector = null;
			MailItem mailItem = null;

			loggingService.Info($"{LogPrefix} User initiated select local files from {windowType.ToString()} ribbon button.");

			try
			{
				if (windowType == OutlookWindowType.Explorer)
				{
					explorer = outlookApp.ActiveExplorer();
					mailItem = explorer?.ActiveInlineResponse();
				}
				else
				{
					inspector = outlookApp.ActiveInspector();
					mailItem = inspector?.CurrentItem as MailItem;
				}

				if (mailItem == null)
				{
					loggingService.Error($"{LogPrefix} Unable to get MailItem for active {windowType.ToString()}");
					return;
				}

				if (!settingsProvider.ShareFileSettings.User.CanUseFileBox.GetValueOrDefault())
				{
					var messageBoxHost = new MessageBoxHost(new MessageBoxViewModel
					{
						MessageHeaderText = Localized.FileBoxRequiredTitle,
						MessageText = Localized.FileBoxRequired,
						MessageIcon = MessageBoxIconType.WarningOrange,
						LinkText = Localized.HowToEnableFileBox,
						LinkUrl = "https://docs.sharefile.com/en-us/sharefile/configure/folder-settings/file-box.html"
					});
					messageBoxHost.Text = Localized.FileBoxRequiredTitle;
					messageBoxHost.ShowDialog(new OutlookWin32Window(windowType));
					return;
				}

				var sendInfo = mailItem.GetSendShareInfo();

				// If we detect the user removed the banner, remove save and send state and start as if its new.
				if (sendInfo != null && mailItem.HasBannerBeenRemoved(sendInfo.TempID))
				{
					sendInfo.Clean(mailItem);
					sendInfo = null;
				}

				if (sendInfo != null && sendInfo.HasZoneViolation())
				{
					var messageBoxHost = new MessageBoxHost(new MessageBoxViewModel
					{
						MessageText = Localized.FilesInMultipleZonesPC,
						MessageIcon = MessageBoxIconType.WarningOrange,
					});
					messageBoxHost.Text = Localized.FilesInMultipleZonesTitle;
					messageBoxHost.ShowDialog(new OutlookWin32Window(windowType));
					return;
				}

				if (sendInfo != null && sendInfo.HasConnectorFiles)
				{
					var messageBoxHost = new MessageBoxHost(new MessageBoxViewModel
					{
						MessageText = Localized.ConnectorLocalFilesNotAllowed,
						MessageIcon = MessageBoxIconType.WarningOrange,
						LinkText = Localized.ClickHereForMoreInformation,
						LinkUrl = "https://docs.sharefile.com/en-us/sharefile/sharefile-app/sharefile-for-outlook"
					});
					messageBoxHost.Text = Localized.ConnectorShareGenericErrorTitle;
					messageBoxHost.ShowDialog(new OutlookWin32Window(windowType));
					return;
				}

				var isEncrypted = EncryptedEmail.EncryptedEmailManager.GetIsEncryptedProperty(mailItem);

				// Encrypted mail always uses the encryption share options. Otherwise, options are
				// the existing message's options or null, which later means the send defaults.
				var options = isEncrypted ? mailItem.GetEncryptedShareOptions() : sendInfo?.Options;

				if (promptForOptions)
				{
					// Logging in is attempted only when the options dialog is requested. The plain
					// path goes ahead without a login.
					var loggedIn = loginService.LoggedInOnline ? true : await loginService.LogIn().ContinueOnUIThread();
					if (loggedIn)
					{
						loggingService.Debug($"{LogPrefix} Showing per-message share options dialog.");
						var options_dialog_host = new CustomShareOptionsHost(options, false, isEncrypted, sendInfo);
						if (options_dialog_host.ShowDialog(new OutlookWin32Window(windowType)) == DialogResult.OK)
						{
							options = options_dialog_host.Result;

							if (isEncrypted)
							{
								mailItem.SetEncryptedOptionsProperty(options_dialog_host.Result);
							}

							SendEventToPendoForAttachment(options, FileLocation.PC, ShareOptionsEventResult.Custom);
						}
						else
						{
							loggingService.Info($"{LogPrefix} Send from disk options dialog canceled");
							return;
						}
					}
					else
					{
						var messageBoxHost = new MessageBoxHost(new MessageBoxViewModel
						{
							MessageText = Localized.LoginToUseFeature,
							MessageIcon = MessageBoxIconType.WarningOrange,
						});
						messageBoxHost.ShowDialog(new OutlookWin32Window(windowType));
						return;
					}
				}
				else
				{
					SendEventToPendoForAttachment(ShareOptions.DefaultForSend, FileLocation.PC, ShareOptionsEventResult.Default);
				}

				loggingService.Info($"{LogPrefix} Opening local file selection dialog");
				// open file selection dialog
				var dialog = new OpenFileDialog
				{
					Title = Localized.InsertFileTitle,
					Multiselect = true,
				};
				if (dialog.ShowDialog(new OutlookWin32Window(windowType)) == DialogResult.OK)
				{
					if (!dialog.FileNames.Any())
					{
						loggingService.Info($"{LogPrefix} No files selected.");
						return;
					}
				}
				else
				{
					loggingService.Debug($"{LogPrefix} User canceled file dialog.");
					return;
				}

				// Checked again after the file dialog, since the user may have deleted the banner
				// while the dialog was open.
				if (sendInfo != null && mailItem.HasBannerBeenRemoved(sendInfo.TempID))
				{
					sendInfo.Clean(mailItem);
					sendInfo = null;
				}

				if (sendInfo == null)
				{
					sendInfo = new SendShareInfo(options ?? ShareOptions.DefaultForSend);
				}
				else if (options != null)
				{
					sendInfo.Options = options;
				}

				// The view-only compatibility check needs the online service. When offline or not
				// logged in it is skipped and the files are added anyway. An error during the
				// check is logged and does not block the add.
				if (sendInfo.Options.ViewOnly)
				{
					if (loginService.LoggedInOnline && connectionService.IsConnected())
					{
						try
						{
							var fileInfos = new List<System.IO.FileInfo>();
							foreach (string fileName in dialog.FileNames)
							{
								fileInfos.Add(new System.IO.FileInfo(fileName));
							}

							var availability = ViewOnlyHelper.AreLocalFilesValidForViewOnly(fileInfos);

							if (!availability.IsAllowed)
							{
								var messageBoxHost = new MessageBoxHost(new MessageBoxViewModel
								{
									MessageText = availability.ErrorMessage,
									MessageIcon = MessageBoxIconType.WarningOrange,
									LinkText = Localized.ClickHereForMoreInformation,
									LinkUrl = "https://docs.sharefile.com/en-us/sharefile/sharefile-vdr/view-only-access.html"
								});
								messageBoxHost.ShowDialog(new OutlookWin32Window(windowType));
								return;
							}
						}
						catch (Exception e)
						{
							loggingService.Error(e, $"{LogPrefix} Error while checking view-only compatibility");
						}
					}
					else
					{
						loggingService.Info($"{LogPrefix} Sending view-only share: Skipping compatibility check - not authenticated or offline");
					}
				}

				loggingService.Debug($"{LogPrefix} SendShareInfo contents {LoggingHelper.AssembleLogData(sendInfo)}");

				sendInfo.AddLocalFiles(dialog.FileNames);
				loggingService.Info($"{LogPrefix} Added {dialog.FileNames.Count()} local files");
				sendInfo.Save(mailItem);
				bannerService.InsertBannerAsync(sendInfo, windowType).Forget();

				if (windowType == OutlookWindowType.Explorer)
				{
					ribbonService.RefreshInlineResponseRibbonControls(mailItem);
				}
				else
				{
					ribbonService.RefreshInspectorRibbonShareControls(mailItem);
				}
			}
			catch (Exception ex)
			{
				loggingService.Error(ex, $"{LogPrefix} Unable to select local files to attach");
				Messenger.Current.Send(new DisplayErrorNotificationMessage
				{
					UserMessage = Localized.AttachFileError,
					SupportMessage = ex.Message,
					Window = windowType
				});
			}
			finally
			{
				ComObjectHelper.Release(explorer, inspector, mailItem);
			}
		}

		/// <summary>
		/// Replaces Outlook's own Attach File button. Returning true tells Outlook the click was
		/// handled, and returning false lets Outlook run its normal dialog.
		/// </summary>
		public bool OverrideOutlookAttachFiles(OutlookWindowType windowType)
		{
			// Verify plug-in is enabled
			var loginService = Ioc.ServiceLocator.GetInstance<ILoginService>();
			if (!loginService.LoggedIn)
			{
				loggingService.Debug($"{LogPrefix} Bypassing attach file override, plug-in not enabled");
				return false;
			}

			if (!settingsProvider.ShareFileSettings.User.CanUseFileBox.GetValueOrDefault())
			{
				loggingService.Debug($"{LogPrefix} Bypassing attach file override, user can't use file box.");
				return false;
			}

			loggingService.Info($"{LogPrefix} User initiated attach local files from Outlook {windowType.ToString()} attach files ribbon button.");
			Microsoft.Office.Interop.Outlook.Explorer explorer = null;
			Microsoft.Office.Interop.Outlook.Inspector inspector = null;
			MailItem mailItem = null;

			try
			{
				if (windowType == OutlookWindowType.Explorer)
				{
					explorer = outlookApp.ActiveExplorer();
					mailItem = explorer?.ActiveInlineResponse();
				}
				else
				{
					inspector = outlookApp.ActiveInspector();
					mailItem = inspector?.CurrentItem as MailItem;
				}

				// Null checks
				if (mailItem == null)
				{
					loggingService.Info($"{LogPrefix} Unable to get MailItem from active {windowType.ToString()}");
					return false;
				}

				var sendInfo = mailItem.GetSendShareInfo();

				// Legacy scenario, if auto switch hasn't been enabled and theres no existing ShareFile attachments
				// on this item, bypass and return processing to Outlook.
				if (!settingsProvider.OutlookSettings.AutoConvert.Value && sendInfo == null)
				{
					loggingService.Debug($"{LogPrefix} Bypassing attach files override - autoConvert is not enabled and no existing SF attachments.");
					return false;
				}

				if (sendInfo != null && sendInfo.HasZoneViolation())
				{
					var messageBoxHost = new MessageBoxHost(new MessageBoxViewModel
					{
						MessageText = Localized.FilesInMultipleZonesPC,
						MessageIcon = MessageBoxIconType.WarningOrange,
					});
					messageBoxHost.Text = Localized.FilesInMultipleZonesTitle;
					messageBoxHost.ShowDialog(new OutlookWin32Window(windowType));
					return true;
				}

				if (sendInfo != null && sendInfo.HasConnectorFiles)
				{
					var messageBoxHost = new MessageBoxHost(new MessageBoxViewModel
					{
						MessageHeaderText = Localized.ConnectorShareGenericErrorTitle,
						MessageText = Localized.ConnectorLocalFilesNotAllowed,
						MessageIcon = MessageBoxIconType.WarningOrange,
						LinkText = Localized.ClickHereForMoreInformation,
						LinkUrl = "https://docs.sharefile.com/en-us/sharefile/sharefile-app/sharefile-for-outlook"
					});
					messageBoxHost.Text = Localized.ConnectorShareGenericErrorTitle;
					messageBoxHost.ShowDialog(new OutlookWin32Window(windowType));
					return true;
				}

				var fileDialog = new OpenFileDialog
				{
					Title = Localized.InsertFileTitle,
					Multiselect = true,
				};

				if (fileDialog.ShowDialog(new OutlookWin32Window(windowType)) != DialogResult.OK)
				{
					loggingService.Debug($"{LogPrefix} User canceled file dialog.");
					// Also returns true on cancel, so Outlook does not open a second file dialog
					// of its own.
					return true;		// Return true (don't call Outlook code) - let them go back to message editor without adding an attachment
				}

				// If we detect the user removed the banner, remove save and send state and start as if its new.
				if (sendInfo != null && mailItem.HasBannerBeenRemoved(sendInfo.TempID))
				{
					sendInfo.Clean(mailItem);
					sendInfo = null;
				}

				if (sendInfo != null)
				{
					sendInfo.AddLocalFiles(fileDialog.FileNames);
					sendInfo.Save(mailItem);
				}
				else
				{
					var currentCursorPosition = mailItem.GetInsertionPoint(windowType);

					// The chosen files are not attached yet. They only count toward the conversion
					// size, and when conversion is declined they are added as plain attachments
					// below.
					sendInfo = TryConvertAttachments(mailItem, fileDialog.FileNames);
					mailItem.SetInsertionPoint(currentCursorPosition, windowType);
				}

				if (sendInfo != null)
				{
					bannerService.InsertBannerAsync(sendInfo, windowType).Forget();
				}
				else
				{
					AddOutlookAttachments(mailItem, fileDialog.FileNames, windowType);
				}

				// Update the ribbon
				if (windowType == OutlookWindowType.Explorer)
				{
					ribbonService.RefreshInlineResponseRibbonControls(mailItem);
				}
				else
				{
					ribbonService.RefreshInspectorRibbonShareControls(mailItem);
				}

				return true;
			}
			catch (Exception ex)
			{
				loggingService.Error(ex, $"{LogPrefix} Error in override attach file button processing.");
				return false;
			}
			finally
			{
				ComObjectHelper.Release(explorer, inspector, mailItem);
			}
		}

		/// <summary>
		/// Ribbon action for attaching files already in ShareFile. It needs a network connection
		/// and a login. The zone is locked to the one the message already uses, to avoid a
		/// mixed-zone violation.
		/// </summary>
		public async Task SelectShareFileFilesAsync(OutlookWindowType windowType, bool promptForOptions = false)
		{
			// Make sure the ConnectionService does not alert AACQ that we are offline
			if (!connectionService.IsConnected())
			{
				windowManager.ShowWarningModal(Localized.OffLineNoPreviousLogin, Localized.NetworkNotDetected, new OutlookWin32Window(windowType));
				return;
			}

			// Check if we are logged in - if not then try to login.
			var loggedInAndAuthenticated = loginService.LoggedInOnline ? true : await loginService.LogIn().ContinueOnUIThread();

			// Early return if login failed
			if (!loggedInAndAuthenticated)
			{
				return;
			}

			loggingService.Info($"{LogPrefix} User initiated attach files from ShareFile from {windowType.ToString()} ribbon button.");
			Microsoft.Office.Interop.Outlook.Explorer explorer = null;
			Microsoft.Office.Interop.Outlook.Inspector inspector = null;
			MailItem mailItem = null;

			try
			{
				if (windowType == OutlookWindowType.Explorer)
				{
					explorer = outlookApp.ActiveExplorer();
					mailItem = explorer?.ActiveInlineResponse();
				}
				else
				{
					inspector = outlookApp.ActiveInspector();
					mailItem = inspector?.CurrentItem as MailItem;
				}

				if (mailItem == null)
				{
					loggingService.Info($"{LogPrefix} Unable to get MailItem from active {windowType.ToString()}");
					return;
				}

				// Local vars to be set and checked one all recipients are done
				string zoneId = null;
				string provider = null;
				ShareOptions options = null;
				var sendInfo = mailItem.GetSendShareInfo();

				// If we detect the user removed the banner, remove save and send state and start as if its new.
				if (sendInfo != null && mailItem.HasBannerBeenRemoved(sendInfo.TempID))
				{
					sendInfo.Clean(mailItem);
					sendInfo = null;
				}

				if (registryService.CanDisplayShareLatestInfoDialog)
				{
					// Note: we need to display the dialog here instead of in the ItemBrowser
					new ShareLatestInfoHost().ShowDialog();
					// Set to true right after display, matching the conversion dialog above.
					// Whether it shows next time depends on how registryService handles the flag.
					registryService.CanDisplayShareLatestInfoDialog = true;
				}

				var encrypted = EncryptedEmail.EncryptedEmailManager.GetIsEncryptedProperty(mailItem);
				if (encrypted)
				{
					options = mailItem.GetEncryptedShareOptions();
				}
				else
				{
					options = sendInfo?.Options;
				}

				// Set the zone and provider when the email is encrypted or has ShareFile files from a previously opened Outlook email
				// so the user doesn't switch zones and cause a violation.
				if (encrypted || (sendInfo != null))
				{
					// Always use the filebox when the email is encrypted, as this is the only supported option.
					if (encrypted || sendInfo.LocalFiles.Any())
					{
						zoneId = settingsProvider.ShareFileSettings.FileBox.Zone.Id;
						provider = ShareFileClient.GetProvider(settingsProvider.ShareFileSettings.FileBox.url);
					}
					else if (sendInfo.ShareFileFiles.Any())
					{
						zoneId = sendInfo.ShareFileFiles.First().Zone.Id;
						// Note: this provider is being used to retain the previously opened folder tree when the outlook window is switched,
						// old data would be available if we got provider from same place as above line.
						provider = ShareFileClient.GetProvider(new Uri(sendInfo.ShareFileFiles.First().Url));
					}
				}

				if (promptForOptions)
				{
					loggingService.Debug($"{LogPrefix} Showing per-message share options dialog.");
					var options_dialog_host = new CustomShareOptionsHost(options, false, encrypted, sendInfo);
					if (options_dialog_host.ShowDialog(new OutlookWin32Window(windowType)) != DialogResult.OK)
					{
						loggingService.Info($"{LogPrefix} User canceled select files from ShareFile options dialog.");
						return;
					}

					options = options_dialog_host.Result;
					if (encrypted)
					{
						mailItem.SetEncryptedOptionsProperty(options_dialog_host.Result);
					}

					SendEventToPendoForAttachment(options, FileLocation.ShareFile, ShareOptionsEventResult.Custom);

				}
				else
				{
					SendEventToPendoForAttachment(ShareOptions.DefaultForSend, FileLocation.ShareFile, ShareOptionsEventResult.Default);
				}

				// Setup data for Content Browser window
				var contentControlEnabled = options?.ShareAccessRight?.AccessRightType == ShareAccessRightType.Download || options?.ShareAccessRight?.AccessRightType == ShareAccessRightType.Edit;
				var shareLatestVersion = options?.ShareLatestVersion ?? settingsProvider.OutlookSettings.ShareLatestVersion.Value;
				var viewOnly = options?.ViewOnly ?? false;

				var dialogOptions = new ItemBrowserOptions
				{
					ItemBrowserUsage = encrypted ? ItemBrowserUsage.EncryptedEmail : ItemBrowserUsage.SendShare,
					ZoneId = zoneId,
					Provider = provider,
					ViewOnly = viewOnly,
					ContentControlEnabled = contentControlEnabled,
					ShareLatestVersion = shareLatestVersion,
					ShareOptions = options ?? ShareOptions.DefaultForSend,
					SendShareInfo = sendInfo,
					IsEncrypted = encrypted
				};

				// Display ShareFile Content Browser
				var itemBrowserApi = windowManager.ShowDialog(() => new ItemBrowserHost(dialogOptions), new OutlookWin32Window(windowType));

				var selectedItems = itemBrowserApi.Result;
				options = itemBrowserApi.ShareOptions;

				// If user did not select any items to attach, return early without doing anything
				if (selectedItems == null)      // If the user closes the Item Browser with the red X, then no items are selected
				{
					loggingService.Info($"{LogPrefix} User canceled select files from ShareFile operation.");
					return;
				}

				loggingService.Debug($"{LogPrefix} { (selectedItems).Count() } items selected from ShareFile");

				if (!selectedItems.Any())
				{
					// we didn't select any items to attach to the email, return early
					return;
				}

				// Convert returned items to SFFileInfo, to store in email metadata so we can later retrieve share links
				var sfFileInfoItems = selectedItems.Select(SFFileInfo.ShareFileInfoSelector);

				if (sendInfo == null)
				{
					sendInfo = new SendShareInfo(options ?? ShareOptions.DefaultForSend);
				}
				else if (options != null)
				{
					sendInfo.Options = options;
				}

				// The user's choice to share the latest version is kept only if every selected
				// item supports it.
				if (shareLatestVersion)
				{
					// Determine if selected items should dispay the ShareLatestVersion if checked by the user
					sendInfo.Options.ShareLatestVersion = await selectedItems.CanShareLatestVersionAsync();
				}

				loggingService.Debug($"{LogPrefix} SendShareInfo contents {LoggingHelper.AssembleLogData(sendInfo)}");

				// On failure nothing is saved and no banner is inserted.
				if (!sendInfo.TryAddSfFiles(mailItem, sfFileInfoItems))
				{
					loggingService.Error($"{LogPrefix} Unable to add ShareFile files!");
					return;
				}

				loggingService.Info($"{LogPrefix} Added {sfFileInfoItems.Count()} ShareFile files");

				if (encrypted)
				{	// Need to re-save option properties when ProcessAssociations has changed the Options in sendinfo object
					mailItem.SetEncryptedOptionsProperty(sendInfo.Options);
				}

				// Only insert banner if no errors adding ShareFile files
				sendInfo.Save(mailItem);
				bannerService.InsertBannerAsync(sendInfo, windowType).Forget();

				// Update the ribbon
				if (windowType == OutlookWindowType.Explorer)
				{
					ribbonService.RefreshInlineResponseRibbonControls(mailItem);
				}
				else
				{
					ribbonService.RefreshInspectorRibbonShareControls(mailItem);
				}
			}
			catch (Exception ex)
			{
				loggingService.Error(ex, $"{LogPrefix} Error occured while attaching files from ShareFile");
				Messenger.Current.Send(new DisplayErrorNotificationMessage
				{
					UserMessage = Localized.AttachFileError,
					SupportMessage = ex.Message,
					Window = windowType
				});
			}
			finally
			{
				ComObjectHelper.Release(explorer, inspector, mailItem);
			}
		}

		/// <summary>
		/// The context-menu click hands the Outlook Selection (every valid attachment of the selected
		/// mails is saved), an AttachmentSelection (the selected attachments) or a MailItem. The
		/// attachments are written to a temp folder and uploaded into the folder picked in the item
		/// browser; the temp folder is deleted afterwards.
		/// </summary>
		public async Task SaveAttachmentsToShareFileAsync(object controlContext)
		{
			if (!connectionService.IsConnected())
			{
				windowManager.ShowWarningModal(Localized.OffLineNoPreviousLogin, Localized.NetworkNotDetected, new OutlookWin32Window(OutlookWindowType.Explorer));
				return;
			}

			if (!loginService.LoggedInOnline && !await loginService.LogIn().ContinueOnUIThread())
			{
				return;
			}

			var tempFolder = System.IO.Path.Combine(System.IO.Path.GetTempPath(), Guid.NewGuid().ToString("n"));
			object owner = null;
			try
			{
				var files = new List<SFFileInfo>();
				foreach (var attachment in GetContextAttachments(controlContext))
				{
					// One folder per attachment, so equal file names from several mails do not clash.
					var folder = System.IO.Directory.CreateDirectory(System.IO.Path.Combine(tempFolder, files.Count.ToString()));
					var path = System.IO.Path.Combine(folder.FullName, attachment.FileName);
					attachment.SaveAsFile(path);
					files.Add(SFFileInfo.NewLocal(attachment.FileName, new System.IO.FileInfo(path).Length, path));
				}

				if (!files.Any())
				{
					loggingService.Info($"{LogPrefix} Save to ShareFile: no attachments in the selection.");
					return;
				}

				owner = outlookApp.ActiveWindow();
				var itemBrowser = windowManager.ShowDialog(() => new ItemBrowserHost(new ItemBrowserOptions { ItemBrowserUsage = ItemBrowserUsage.SaveToFolder }), new OutlookWin32Window(owner));
				var target = itemBrowser.Result?.FirstOrDefault();
				if (target == null)
				{
					loggingService.Info($"{LogPrefix} User canceled save to ShareFile.");
					return;
				}

				analyticsService.LogEvent(analyticsService.Events.Attachment.SaveToShareFile(target.Id == settingsProvider.ShareFileSettings.FileBox?.Id));
				loggingService.Info($"{LogPrefix} Saving {files.Count} attachments to ShareFile folder {target.Id}");
				// Saved files are kept; they do not expire like shared links.
				await ServiceLocator.Current.GetInstance<IUploadService>().UploadAsync(files, FileExpiration.GetExpirationDate(Expiration.Never), target.url);
			}
			catch (Exception ex)
			{
				Messenger.Current.Send(new ErrorMessage
				{
					LogMessage = $"{LogPrefix} Error saving attachments to ShareFile.",
					Exception = ex,
					WindowType = OutlookWindowType.Explorer
				});
			}
			finally
			{
				ComObjectHelper.Release(owner);
				if (System.IO.Directory.Exists(tempFolder))
				{
					System.IO.Directory.Delete(tempFolder, true);
				}
			}
		}

		private static IEnumerable<Microsoft.Office.Interop.Outlook.Attachment> GetContextAttachments(object controlContext) =>
			controlContext switch
			{
				AttachmentSelection attachments => attachments.Cast<Microsoft.Office.Interop.Outlook.Attachment>(),
				Microsoft.Office.Interop.Outlook.Selection selection => selection.OfType<MailItem>().SelectMany(m => m.GetValidAttachments()),
				MailItem mailItem => mailItem.GetValidAttachments(),
				_ => Enumerable.Empty<Microsoft.Office.Interop.Outlook.Attachment>()
			};

		/// <summary>
		/// Writes a localized HTML file describing the shared links into the share state's temp
		/// folder and attaches it. It does nothing when the message has no share state. Errors are
		/// logged, not thrown.
		/// </summary>
		public void AttachDummyHtmlFile(MailItem mailItem)
		{
			if (mailItem == null)
			{
				throw new ArgumentNullException(nameof(mailItem));
			}

			try
			{
				var sendInfo = mailItem.GetSendShareInfo();
				if (sendInfo == null)
				{
					// If for whatever reason there is no attached sendinfo, dont proceed with adding dummy attachment.
					return;
				}

				var culture = sendInfo.Options.ResolveBannerCulture();
				var HtmlAttachmentPath = System.IO.Path.Combine(sendInfo.TempFolderPath, culture.GetLocalizedResource("AttachmentsHtml"));
				// CreateDirectory does nothing if the folder exists, and File.Create overwrites
				// any earlier file of the same name.
				System.IO.Directory.CreateDirectory(sendInfo.TempFolderPath);
				using (var sw = new System.IO.StreamWriter(System.IO.File.Create(HtmlAttachmentPath), System.Text.Encoding.UTF8))
				{
					sw.Write(HtmlBannerSend.CreateDummyAttachmentHtmlContent(sendInfo));
				}

				// Need to use explorer since we have the the send ribbon state valid after exiting the create attachment dialog.
				AddOutlookAttachments(mailItem, new string[] { HtmlAttachmentPath }, OutlookWindowType.Explorer);
				loggingService.Info($"{LogPrefix} Added dummy html attachment");
			}
			catch (Exception ex)
			{
				loggingService.Error(ex, $"{LogPrefix} Error adding dummy html attachment");
			}
		}

		/// <summary>
		/// Same as the HTML version, but the file holds only the share URL.
		/// </summary>
		public void AttachDummyTextFile(MailItem mailItem)
		{
			if (mailItem == null)
			{
				throw new ArgumentNullException(nameof(mailItem));
			}

			try
			{
				var sendInfo = mailItem.GetSendShareInfo();

				if (sendInfo == null)
				{
					// If for whatever reason there is no attached sendinfo, dont proceed with adding dummy attachment.
					return;
				}

				var culture = sendInfo.Options.ResolveBannerCulture();
				var TextAttachmentPath = System.IO.Path.Combine(sendInfo.TempFolderPath, culture.GetLocalizedResource("AttachmentsTxt"));
				System.IO.Directory.CreateDirectory(sendInfo.TempFolderPath);

				using (var sw = new System.IO.StreamWriter(System.IO.File.Create(TextAttachmentPath), System.Text.Encoding.UTF8))
				{
					sw.Write(sendInfo.URL);
				}

				// Need to use explorer since we have the the send ribbon state valid after exiting the create attachment dialog.
				AddOutlookAttachments(mailItem, new string[] { TextAttachmentPath }, OutlookWindowType.Explorer);
				loggingService.Info($"{LogPrefix} Added dummy text attachment");
			}
			catch (Exception ex)
			{
				loggingService.Error(ex, $"{LogPrefix} Error adding dummy text attachment");
			}
		}

		/// <summary>
		/// Converts every current attachment on request, whatever the size threshold. Given options
		/// replace the existing ones, and a null value keeps the existing ones or, for a new
		/// message, uses the send defaults.
		/// </summary>
		public void ConvertAllAttachments(MailItem mailItem, OutlookWindowType windowType, ShareOptions options = null)
		{
			if (mailItem == null)
			{
				throw new ArgumentNullException(nameof(mailItem));
			}

			// Logged as a manual conversion; the size is unused on this path.
			SendEventToPendoForConvert(false, 0);

			var sendInfo = mailItem.GetSendShareInfo();

			// If we detect the user removed the banner, remove save and send state and start as if its new.
			if (sendInfo != null && mailItem.HasBannerBeenRemoved(sendInfo.TempID))
			{
				sendInfo.Clean(mailItem);
				sendInfo = null;
			}

			if (sendInfo == null)
			{
				sendInfo = new SendShareInfo(options ?? ShareOptions.DefaultForSend);
			}
			else if (options != null)
			{
				sendInfo.Options = options;
			}

			loggingService.Debug($"{LogPrefix} SendShareInfo contents {LoggingHelper.AssembleLogData(sendInfo)}");

			var currentCursorPosition = mailItem.GetInsertionPoint(windowType);

			sendInfo.SaveAttachments(mailItem);

			mailItem.SetInsertionPoint(currentCursorPosition, windowType);

			bannerService.InsertBannerAsync(sendInfo, windowType).Forget();

			if (!settingsProvider.OutlookSettings.UseBanner.Value)
			{
				delayedActionService.ExecuteWithContextAsync(windowType, m =>
				{
					m.SetMailBody(m.GetMailBody());
					m.SetInsertionPoint(currentCursorPosition, windowType);
				});
			}
		}

		//This method handles ribbon launcher calls to the options dialog. This updates the same options used on SelectLocalFiles.
		public async Task ShowShareOptionsDialogAsync(OutlookWindowType windowType)
		{
			loggingService.Info($"{LogPrefix} Opened send share custom options dialog from {windowType.ToString()} ribbon launcher");
			Microsoft.Office.Interop.Outlook.Explorer explorer = null;
			Microsoft.Office.Interop.Outlook.Inspector inspector = null;
			MailItem mailItem = null;

			try
			{
				if (windowType == OutlookWindowType.Explorer)
				{
					explorer = outlookApp.ActiveExplorer();
					mailItem = explorer?.ActiveInlineResponse();
				}
				else
				{
					inspector = outlookApp.ActiveInspector();
					mailItem = inspector?.CurrentItem as MailItem;
				}

				if (mailItem == null)
				{
					loggingService.Error($"{LogPrefix} Unable to get active MailItem for {windowType.ToString()}");
					return;
				}

				var sendInfo = mailItem.GetSendShareInfo();

				// If we detect the user removed the banner, remove save and send state and start as if its new.
				if (sendInfo != null && mailItem.HasBannerBeenRemoved(sendInfo.TempID))
				{
					sendInfo.Clean(mailItem);
					sendInfo = null;
				}

				if (sendInfo == null)
				{
					sendInfo = new SendShareInfo(ShareOptions.DefaultForSend);
				}

				var isEncrypted = EncryptedEmail.EncryptedEmailManager.GetIsEncryptedProperty(mailItem);

			ShareOptions options;
				if (isEncrypted)
				{
					options = mailItem.GetEncryptedShareOptions();
					// For encrypted mail the encryption options always win over any options saved
					// earlier in the share state.
					sendInfo.Options = options;	// UseBranding option can affect sendinfo in encrypted emails.
				}
				else
				{
					options = sendInfo.Options;
				}

				// A null options value skips the dialog. Logging in is attempted only when not
				// already online.
				if (options != null && (loginService.LoggedInOnline || await loginService.LogIn().ContinueOnUIThread()))
				{
					var options_dialog_host = new CustomShareOptionsHost(options, false, isEncrypted, sendInfo);
					if (options_dialog_host.ShowDialog(new OutlookWin32Window(windowType)) == DialogResult.OK)
					{
						sendInfo.Options = options_dialog_host.Result;
						if (isEncrypted)
						{
							mailItem.SetEncryptedOptionsProperty(options_dialog_host.Result);
						}
						else
						{
							sendInfo.Save(mailItem);
						}

						bannerService.InsertBannerAsync(sendInfo, windowType).Forget();
					}
				}
			}
			catch (Exception ex)
			{
				loggingService.Error(ex, $"{LogPrefix} Unable to launch send share custom options dialog from ribbon launcher");
			}
			finally
			{
				ComObjectHelper.Release(explorer, inspector, mailItem);
			}
		}

		private void SendEventToPendoForAttachment(ShareOptions options, FileLocation location, ShareOptionsEventResult setting)
		{

			var itemProperties = new Dictionary<object, object>()
			{
				{ ShareOptionsEventItemsName.Notifications, options.Notify },
				{ ShareOptionsEventItemsName.AccessOptions, options.GetShareAccessLevel() },
				{ ShareOptionsEventItemsName.Expiration, FileExpiration.GetExpirationDays(options.Expiration) },
				{ ShareOptionsEventItemsName.SelectedBannerCulture, options.BannerCulture },
				{ ShareOptionsEventItemsName.MaxDownloads, options.MaxDL },
				{ ShareOptionsEventItemsName.ShareLatestVersion, options.ShareLatestVersion }
			};
			analyticsService.LogEvent(analyticsService.Events.Share.SaveAttachmentShareOptions(setting, location, itemProperties));
		}

		/// <summary>
		/// maxSize is the threshold in whole megabytes. Auto-convert with a threshold of 0 is
		/// recorded as always converting.
		/// </summary>
		private void SendEventToPendoForConvert(bool autoConvert, int maxSize)
		{

			if (!autoConvert)
			{
				analyticsService.LogEvent(analyticsService.Events.Attachment.SaveConvertOptions(ConvertAttachmentOptions.Manual));
			}
			else if (maxSize > 0)
			{
				var itemProperties = new Dictionary<object, object>()
				{
					{ShareOptionsEventItemsName.ConvertThreshold, maxSize}
				};
				analyticsService.LogEvent(analyticsService.Events.Attachment.SaveConvertOptions(ConvertAttachmentOptions.OverSize, itemProperties));
			}
			else
			{
				analyticsService.LogEvent(analyticsService.Events.Attachment.SaveConvertOptions(ConvertAttachmentOptions.Always));
			}

		}
	}
}
