using System;
using Microsoft.Office.Interop.Word;
using Mitero.Helpers;
using Mitero.ShareInfo;

namespace Mitero.Services.BannerService.Providers
{
    public abstract class BannerProviderBase : IDisposable
    {
        private bool disposed;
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

        public void Dispose()
        {
            Dispose(true);
            // Cleanup is done, so the finalizer need not run.
            GC.SuppressFinalize(this);
        }

        protected virtual void Dispose(bool disposing)
        {
            // Repeated calls stop here, so the document is released at most once.
            if (disposed)
                return;
            // Only explicit Dispose releases the document; the finalizer path skips it, as
            // referenced objects may already be finalized.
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
