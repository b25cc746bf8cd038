/*
 * Declares a factory that picks a banner provider for a given mail item and share info.
 */
namespace Mitero.Services.BannerService
{
    using Mitero.ShareInfo;
    using Providers;
    using Microsoft.Office.Interop.Outlook;

    public interface IBannerProviderFactory
    {
        BannerProviderBase GetProvider(MailItem mailItem, ShareInfoBase shareInfo);
    }
}
