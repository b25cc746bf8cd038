/*
 * Creates ShareFile request shares for Outlook messages in two stages. When the user adds a
 * request, AddRequestShareAsync checks the connection and login and can prompt for options. It
 * then sends an analytics event, saves a RequestShareInfo on the window's mail item and inserts a
 * banner. At send time ProcessRequestSharesAsync creates a server share for each saved request and
 * stores its URL. If any request requires login, it also registers the message's recipients as
 * aliases and afterwards finalizes the share IDs on the mail item found by its entry ID.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using System.Windows.Forms;
using Mitero.Extensions;
using Mitero.Mail;
using Mitero.Messages;
using Mitero.Models;
using Mitero.ShareInfo;
using Mitero.Utility;
using Mitero.Wpf.Dialogs.CustomShareOptions;
using Mitero.Services.Analytics;
using Mitero.Services.Analytics.Events;
using ShareFile.Api.Client;
using ShareFile.Api.Client.Enums;
using ShareFile.Api.Client.Events.SessionManagement;
using ShareFile.Api.Client.Exceptions;
using ShareFile.Api.Client.Models;
using Share = ShareFile.Api.Client.Models.Share;

namespace Mitero.Services
{
  public class RequestShareService : IRequestShareService
  {
    private const string LogPrefix = "[RequestShareService]";
    private readonly ILoggingService loggingService;
    private readonly ISettingsProvider settingsProvider;
    private readonly IDelayedActionService delayedActionService;
    private readonly Banner.IBannerService bannerService;
    private readonly ILoginService loginService;
    private readonly Connection.IConnectionService connectionService;
    private readonly Analytics.IAnalyticsService analyticsService;
    private readonly IShareFileClient shareFileClient;
    private readonly IWindowManager windowManager;

    public RequestShareService(
      ILoggingService loggingService,
      ISettingsProvider settingsProvider,
      IDelayedActionService delayedActionService,
      Banner.IBannerService bannerService,
      ILoginService loginService,
      Connection.IConnectionService connectionService,
      Analytics.IAnalyticsService analyticsService,
      IShareFileClient shareFileClient,
      IWindowManager windowManager)
    {
      this.loggingService = loggingService;
      this.settingsProvider = settingsProvider;
      this.delayedActionService = delayedActionService;
      this.bannerService = bannerService;
      this.loginService = loginService;
      this.connectionService = connectionService;
      this.analyticsService = analyticsService;
      this.shareFileClient = shareFileClient;
      this.windowManager = windowManager;
    }

    /// <summary>
    /// The request share itself is created on send (ProcessRequestSharesAsync); here the request
    /// is stored on the window's message and its link inserted, with the TempID as the link.
    /// </summary>
    public async Task AddRequestShareAsync(OutlookWindowType windowType, bool promptForOptions)
    {
      // When offline, a modal warning is shown over the Outlook window and nothing is saved or
      // inserted.
      if (!connectionService.IsConnected())
      {
        windowManager.ShowWarningModal(Localization.Localized.OffLineNoPreviousLogin, Localization.Localized.NetworkNotDetected, new OutlookWin32Window(windowType));
        return;
      }

      // Login is attempted only if the user is not already logged in online; a login that returns
      // false ends the method without saving anything.
      if (!loginService.LoggedInOnline && !await loginService.LogIn().ContinueOnUIThread())
      {
        return;
      }

      // Defaults are used as they are when no prompt is wanted; the dialog's result replaces them
      // only when it closes with OK.
      var options = ShareOptions.DefaultForRequest;
      if (promptForOptions)
      {
        var optionsHost = new CustomShareOptionsHost(options, false, false);
        if (optionsHost.ShowDialog(new OutlookWin32Window(windowType)) != DialogResult.OK)
        {
          loggingService.Info($"{LogPrefix} User canceled request share options dialog.");
          return;
        }

        options = optionsHost.Result;
      }

      // The event records the options actually chosen, either the defaults or the dialog result.
      SendEventToPendoForRequest(options);
      var requestInfo = new RequestShareInfo(options);
      // Awaited before the banner is inserted, so the request is stored on the mail item first.
      await delayedActionService.ExecuteWithContextAsync(windowType, mailItem => requestInfo.Save(mailItem));
      await bannerService.InsertBannerAsync(requestInfo, windowType);
    }

    public async Task ProcessRequestSharesAsync(SendSpecification sendSpec)
    {
      // The query is deferred, so Any, Count and each of the two loops enumerate ShareInfoList
      // again.
      var requestInfoList = sendSpec.ShareInfoList.OfType<RequestShareInfo>();      
      if (!requestInfoList.Any())
      {
        loggingService.Info($"{LogPrefix} Skipping request share processing - no request shares.");
        return;
      }

      loggingService.Info($"{LogPrefix} Processing {requestInfoList.Count()} request shares.");
      // Set by any request that requires login; finalization then runs once and covers every
      // request in the list, including those that do not require login.
      var finalizationRequired = false;

      foreach (var requestInfo in requestInfoList)
      {
        loggingService.Info($"{LogPrefix} Processing request share {requestInfo.TempID}");
        // Shares are created one at a time; an exception from any server call propagates and stops
        // the remaining requests and the finalization.
        var requestShare = await CreateRequestShareAsync(requestInfo.Options);
        requestInfo.URL = requestShare.Uri.ToString();

        loggingService.Info($"{LogPrefix} Created request share ID {requestShare.Id}");

        if (requestInfo.Options.RequireLogin)
        {
          loggingService.Info($"{LogPrefix} Adding recipient aliases to share.");
          // Aliases are added for all recipients of the message, not only for some of them.
          await shareFileClient.Shares.CreateAliasesAsync(requestShare.url, sendSpec.RecipientsToAlias.AllRecipients);
          finalizationRequired = true;
        }
      }

      if (finalizationRequired)
      {
        // Runs through the delayed action service and finds the mail item again by EntryID; for
        // each request it finalizes the share ID, cleans the temporary data and saves the item.
        await delayedActionService.ExecuteAsync(() =>
        {
          var mailService = ServiceLocator.Current.GetInstance<IMailService>();
          mailService.FindMailItemByEntryID(sendSpec.EntryID, (mailItem) =>
          {
            foreach (var requestInfo in requestInfoList)
            {
              mailItem.FinalizeShareID(requestInfo);
              requestInfo.Clean(mailItem);
              mailItem.Save();
            }
          });
        });
      }
    }

    /// <summary>
    /// Create a ShareFile request share on the server.
    /// </summary>
    /// <param name="options">Request Share creation options.</param>
    /// <returns>Request Share.</returns>
    internal Task<Share> CreateRequestShareAsync(ShareOptions options)
    {
      // The null check sits outside the async method, so the exception is thrown at the call
      // rather than stored in the returned task.
      if (options == null)
      {
        throw new ArgumentNullException(nameof(options));
      }

      return CreateRequestShareInternalAsync(options);
    }

    private async Task<Share> CreateRequestShareInternalAsync(ShareOptions options)
    {
      Uri parentUri;

      // Without a target folder, the share's parent is the AllShared alias, resolved to its final
      // URI.
      if (options.TargetFolder != null)
        parentUri = await shareFileClient.Items.GetFinalUriAsync(options.TargetFolder);
      else
        parentUri = await shareFileClient.Items.GetFinalUriAsync(ItemAlias.AllShared);

      loggingService.Debug($"{LogPrefix} Create request share, parentUri {parentUri}");

      var request = new Share()
      {
        ShareType = new SafeEnum<ShareType>() { Enum = ShareType.Request },
        Title = "Request",
        ShareAccessLevel = options.GetShareAccessLevel(),
        Parent = new Item
        {
          url = parentUri
        },
        ExpirationDate = options.Expiration,
        MaxDownloads = -1
      };

      // WithBaseUri sends the create call to the parent's resolved URI; options.Notify is passed
      // along with the share.
      return await shareFileClient
        .Shares
        .Create(request, options.Notify)
        .WithBaseUri(parentUri)
        .ExecuteAsync();
    }

    #region Pendo
    /// <summary>
    /// Expiration is reported in days, and UseFileBox is true only when TargetFolder equals "box",
    /// ignoring case.
    /// </summary>
    private void SendEventToPendoForRequest(ShareOptions options)
    {
      var parameters = new System.Collections.Generic.Dictionary<object, object>()
      {
        { ShareOptionsEventItemsName.Notifications, options.Notify },
        { ShareOptionsEventItemsName.AccessOptions, options.GetShareAccessLevel() },
        { ShareOptionsEventItemsName.Expiration, FileExpiration.GetExpirationDays(options.Expiration) },
        { ShareOptionsEventItemsName.SelectedBannerCulture, options.BannerCulture},
        { ShareOptionsEventItemsName.UseFileBox, "box".Equals(options.TargetFolder, StringComparison.OrdinalIgnoreCase) }
      };

      // The event is always reported with the Default result, whether or not the options dialog
      // was shown.
      analyticsService.LogEvent(analyticsService.Events.Share.SaveRequestShareOptions(ShareOptionsEventResult.Default, parameters));
    }
    #endregion
  }
}
