/*
 * Chooses the banner provider for a mail item. It reads the Outlook window that is active now. If
 * that window exposes a Word document (an inspector using the Word editor, or an explorer's
 * inline-response editor), the document goes to an HTML provider. Otherwise the mail item goes to
 * a text provider. The share-info type decides which of the three providers in each family is
 * built. Failures are logged and rethrown, and the COM references taken here are released on every
 * path.
 */
using System;
using Microsoft.Office.Interop.Outlook;
using Microsoft.Office.Interop.Word;
using Application = Microsoft.Office.Interop.Outlook.Application;
using Exception = System.Exception;

namespace Mitero.Services.BannerService;

using global::Mitero.Extensions;
using global::Mitero.Exceptions;
using global::Mitero.Helpers;
using global::Mitero.ShareInfo;
using global::Mitero.Services.BannerService.Providers;

public class BannerProviderFactory : IBannerProviderFactory
{
    private readonly ILoggingService loggingService;
    private const string LogPrefix = "[BannerProviderFactory]";

    public BannerProviderFactory(ILoggingService loggingService)
    {
        this.loggingService = loggingService;
    }

    public BannerProviderBase GetProvider(MailItem mailItem, ShareInfoBase shareInfo)
    {
        if (mailItem is null)
        {
            throw new ArgumentNullException(nameof(mailItem));
        }

        if (shareInfo is null)
        {
            throw new ArgumentNullException(nameof(shareInfo));
        }

        // These are declared outside the try block so the finally block can release them.
        Application? outlookApp = null;
        object? activeWindow = null;


        try
        {
            Microsoft.Office.Interop.Word.Document? wordEditor = null;
            outlookApp = mailItem.Application;
            activeWindow = outlookApp?.ActiveWindow();

            if (activeWindow is Inspector inspector)
            {
                // An inspector that does not use the Word editor leaves wordEditor null, so it
                // gets a text provider.
                if (inspector is { EditorType: OlEditorType.olEditorWord } && inspector.IsWordMail())
                {
                    wordEditor = inspector.WordEditor as Document;
                }
            }
            else if (activeWindow is Explorer explorer)
            {
                wordEditor = explorer.ActiveInlineResponseWordEditor();
            }
            else
            {
                // This also covers a null application or a null active window, because neither
                // matches a type pattern.
                throw new BannerException("activeWindow should be of type Inspector or Explorer");
            }

            return wordEditor is null
            ? GetTextBannerProvider(shareInfo, mailItem)
                : GetHtmlBannerProvider(shareInfo, wordEditor);
        }
        catch (BannerException ex)
        {
            loggingService.Error(ex, $"{LogPrefix} Unable to get Banner provider due to unsupported ShareInfo or MailItem");
            // throw; rethrows the same exception with its stack trace intact, after logging it
            // with the more specific message.
            throw;
        }
        catch (Exception ex)
        {
            loggingService.Error(ex, $"{LogPrefix} Unable to get Banner provider");
            throw;
        }
        finally
        {
            // The Word document is not released here, because the HTML provider that is returned
            // keeps it.
            ComObjectHelper.Release(outlookApp, activeWindow);
        }
    }

    /// <summary>
    /// Both switches are called inside GetProvider's try block. An unsupported share-info type
    /// therefore throws a BannerException, which is logged and rethrown there.
    /// </summary>
    private BannerProviderBase GetHtmlBannerProvider(ShareInfoBase shareInfo, Document document) =>
        shareInfo switch
        {
            SendShareInfo sendShareInfo => new HtmlBannerSendProvider(sendShareInfo, document),
            RequestShareInfo requestShareInfo => new HtmlBannerRequestProvider(requestShareInfo, document),
            WorkflowInfo workflowInfo => new HtmlBannerWorkflowProvider(workflowInfo, document),
            _ => throw new BannerException($"Unsupported ShareInfo : {shareInfo.GetType()}"),
        };
    
    private BannerProviderBase GetTextBannerProvider(ShareInfoBase shareInfo, MailItem mailItem) =>
        shareInfo switch
        {
            SendShareInfo sendShareInfo => new TextBannerSendProvider(sendShareInfo, mailItem),
            RequestShareInfo requestShareInfo => new TextBannerRequestProvider(requestShareInfo, mailItem),
            WorkflowInfo workflowInfo => new TextBannerWorkflowProvider(workflowInfo, mailItem),
            _ => throw new BannerException($"Unsupported ShareInfo : {shareInfo.GetType()}"),
        };
}
