/*
 * Base for banner providers: subclasses implement inserting, updating and removing a banner, using
 * a share-info object and an optional Word document passed at construction. A static helper finds
 * the mail item of Outlook's active window and reports the window's kind. Explicit disposal
 * releases the held Word document's COM object once; the finalizer path skips that release.
 */
using System;
using Microsoft.Office.Interop.Outlook;
using Microsoft.Office.Interop.Word;
using Mitero.Extensions;
using Mitero.Helpers;
using Mitero.ShareInfo;
using Document = Microsoft.Office.Interop.Word.Document;

namespace Mitero.Services.BannerService.Providers
{
    public abstract class BannerProviderBase : IDisposable
    {
        private bool disposed;
        /// <summary>
        /// Null when the constructor's default is used; Dispose still passes it to the release
        /// helper.
        /// </summary>
        protected readonly Document Document;
        protected readonly ShareInfoBase ShareInfo;

        public abstract void InsertBanner();
        public abstract void UpdateBanner();
        public abstract void RemoveBanner();

        protected BannerProviderBase(ShareInfoBase shareInfo,Document document = null)
        {
            Document = document;
            ShareInfo = shareInfo;
        }

        /// <summary>
        /// The HTML providers hold the Word editor of the active window; the banner classes work on
        /// the mail item of that same window, read here together with the window's kind.
        /// </summary>
        protected static MailItem GetActiveMailItem(out OutlookWindowType windowType)
        {
            var activeWindow = ServiceLocator.Current.GetInstance<Microsoft.Office.Interop.Outlook.Application>().ActiveWindow();
            try
            {
                if (activeWindow is Explorer explorer)
                {
                    windowType = OutlookWindowType.Explorer;
                    // An explorer window gives its active inline response rather than a selected
                    // item.
                    return explorer.ActiveInlineResponse();
                }

                windowType = OutlookWindowType.Inspector;
                // Any non-explorer window is reported as Inspector; the result is null if it isn't
                // an inspector or its item isn't a mail item.
                return (activeWindow as Inspector)?.CurrentItem as MailItem;
            }
            finally
            {
                // Runs after either return, so the window reference is released once the item has
                // been read.
                ComObjectHelper.Release(activeWindow);
            }
        }

        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        protected virtual void Dispose(bool disposing)
        {
            // Makes repeated Dispose calls do nothing.
            if (disposed)
                return;
            if (disposing)
            {
                ComObjectHelper.Release(Document);
            }
            disposed = true;
            
        }

        ~BannerProviderBase()
        {
            Dispose(false);
        }
    }
}
