using System.Diagnostics.CodeAnalysis;
using System.Security;
using System.Threading.Tasks;
using Microsoft.Office.Interop.Outlook;
using Mitero.Models;
using Mitero.ShareInfo;

namespace Mitero.Services.Banner
{
    /// <summary>
    /// Service to add and remove the email banner.
    /// </summary>
    public interface IBannerService
    {
        /// <summary>
        /// True while a banner is being inserted, so a second insertion is not started.
        /// </summary>
        bool BannerInsertionInProgress { get; }

        /// <summary>
        /// Works on the mail item body if present, or the mail item HTML body
        /// if the plain text body is empty. If the HTML body is null, clear the plain
        /// text body and set the HTML body property
        /// </summary>
        void InsertBanner(MailItem mailItem, ShareInfoBase shareInfo, OutlookWindowType windowType);

        /// <summary>
        /// Works on the current window's mail item instead of taking one as an argument.
        /// </summary>
        Task InsertBannerAsync(ShareInfoBase shareInfo, OutlookWindowType windowType);

        /// <summary>
        /// Removes the email banner from the current email.
        /// </summary>
        void RemoveBanner(MailItem mailItem, SendShareInfo sendShareInfo);
    }
}
