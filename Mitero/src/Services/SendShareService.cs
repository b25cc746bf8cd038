namespace Mitero.Services;

using Mitero.Extensions;
using Mitero.Helpers;
using Mitero.Models;
using Mitero.ShareInfo;
using ShareFile.Api.Client;
using ShareFile.Api.Client.Enums;
using ShareFile.Api.Client.Models;
using System;
using System.Linq;
using System.Threading.Tasks;

/// <summary>
/// Provides consolidated access to send share operations,
/// including uploading files and creating share links.
/// </summary>
public class SendShareService : ISendShareService
{
    private const string LogPrefix = "[SendShareService]";

    private readonly ILoggingService loggingService;

    /// <summary>
    /// Initializes a new instance of the <see cref="SendShareService"/> class.
    /// </summary>
    /// <param name="loggingService">Service for logging.</param>
    public SendShareService(ILoggingService loggingService)
    {
        this.loggingService = loggingService;
    }

    /// <inheritdoc />
    public async Task<SendSpecification> ProcessSendShareAsync(SendSpecification sendSpec)
    {
        if (sendSpec == null)
        {
            throw new ArgumentNullException(nameof(sendSpec));
        }

        // Only the first SendShareInfo is processed. With none, the spec is returned unchanged and
        // no API calls are made.
        var sendInfo = sendSpec.ShareInfoList.OfType<SendShareInfo>().FirstOrDefault();
        if (sendInfo == null)
        {
            this.loggingService.Info($"{LogPrefix} Skipping send share processing - No shared files.");
            return sendSpec;
        }

        this.loggingService.Info($"{LogPrefix} Processing send share {sendInfo.TempID}");

        var api = ServiceLocator.Current.GetInstance<IShareFileClient>();
        var items = new System.Collections.Generic.List<Item>();

        // Handle already uploaded links (ShareFileV3 and ShareFileV4) by reusing entity URL.
        foreach (var file in sendInfo.ShareFileFiles)
        {
            // V3 files already carry a usable URL. ShareFile files need one API call each to
            // resolve it. Any other type is skipped here.
            if (file.Type == SFFileType.ShareFileV3)
            {
                items.Add(new()
                {
                    Id = file.ItemID,
                    url = new(file.Url),
                    Zone = new() { Id = file.Zone?.Id },
                });
            }
            else if (file.Type == SFFileType.ShareFile)
            {
                items.Add(new()
                {
                    Id = file.ItemID,
                    url = await api.Items.GetFinalUriAsync(file.ItemID),
                    Zone = new() { Id = file.Zone?.Id },
                });
            }
        }

        // Handle uploading the send files.
        var sendFiles = sendInfo.LocalFiles.ToList();
        // Uploaded files go to the FileBox, so they all take the FileBox zone rather than a
        // per-file zone.
        var fileboxZone = ServiceLocator.Current.GetInstance<ISettingsProvider>().ShareFileSettings.FileBox.Zone;

        if (sendFiles.Any())
        {
            var uploadService = ServiceLocator.Current.GetInstance<IUploadService>();
            var filesToUpload = sendFiles.ToList();

            var uploadResult = await uploadService.UploadAsync(
                filesToUpload,
                sendInfo.Options.Expiration,
                await api.Items.GetFinalUriAsync(ItemAlias.FileBox),
                false,
                sendInfo,
                fileboxZone.ZoneServices);

            // Uploaded items are appended after the existing ones, so an already-uploaded file,
            // when present, supplies the base URI and zone for the share.
            items.AddRange(uploadResult.UploadedFiles.Select(uploadedFile => new Item
            {
                Id = uploadedFile.Id,
                url = uploadedFile.url,
                Zone = fileboxZone,
            }));
        }

        // Create the share and add email aliases.
        var share = await this.CreateSendShareAsync(sendInfo.Options, sendSpec.Subject, items, sendInfo.HasConnectorFiles);
        // Uri is the link for recipients. url is the API entity used for later calls, such as
        // adding aliases.
        sendInfo.URL = share.Uri.ToString();
        sendInfo.ApiUri = share.url.AbsoluteUri;

        this.loggingService.Info($"{LogPrefix} Created send share ID {share.Id}");

        // Aliases are added only for the plain RequireLogin option, even though a connector share
        // also requires login for the employee options.
        if (sendInfo.Options.RequireLogin)
        {
            this.loggingService.Info($"{LogPrefix} Adding email aliases.");
            await api.Shares.CreateAliasesAsync(share.url, sendSpec.RecipientsToAlias.AllRecipients);
        }

        return sendSpec;
    }

    /// <summary>
    /// Argument checks run before the async method so that null arguments throw right away, not
    /// inside the returned task.
    /// </summary>
    internal Task<Share> CreateSendShareAsync(ShareOptions options, string shareName, System.Collections.Generic.IEnumerable<Item> items, bool isConnectorShare = false)
    {
        if (options == null)
        {
            throw new ArgumentNullException(nameof(options));
        }

        if (items == null)
        {
            throw new ArgumentNullException(nameof(items));
        }

        return this.CreateSendShareInternalAsync(options, shareName, items, isConnectorShare);
    }

    private async Task<Share> CreateSendShareInternalAsync(ShareOptions options, string shareName, System.Collections.Generic.IEnumerable<Item> items, bool isConnectorShare)
    {
        // Responses from both share links and connector uris need to be used to query the new share.
        var baseUri = items.First().url;

        // Create a new share on the storage center with items as the content.
        var share = new Share
        {
            ShareType = new() { Enum = ShareType.Send },
            Title = !string.IsNullOrEmpty(shareName) ? shareName : "Send",
            Items = items,
            ExpirationDate = options.Expiration,
            MaxDownloads = -1,
            ShareAccessRight = options.ShareAccessRight,
            IsViewOnly = options.ViewOnly,

            // All files and folders are in the same drive, so we have one zone for the entire share.
            Zone = items.First().Zone,

            // This logic is here to make sure that we don't set anything related to credentials to null if they share wasn't uploaded via a connector.
            // This prevents overwriting important properties like UsesStreamIds.
            UsesStreamIDs = options.ShareLatestVersion,
        };

        // Connector shares get explicit login and user-info flags. Other shares derive the same
        // from a single access level.
        if (isConnectorShare)
        {
            share.RequireUserInfo = options.RequireInfo;
            share.RequireLogin = options.RequireLogin || options.RequireLoginEmployeesAndClients || options.RequireLoginEmployeesOnly;
        }
        else
        {
            share.ShareAccessLevel = options.GetShareAccessLevel();
        }

        return await ServiceLocator.Current
            .GetInstance<IShareFileClient>()
            .Shares.Create(share, options.Notify)
            .WithBaseUri(baseUri)
            .ExecuteAsync();
    }
}
