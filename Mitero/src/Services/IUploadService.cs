using System;
using System.Collections.Generic;
using ShareFile.Api.Client.Models;
using Mitero.Models;
using Mitero.ShareInfo;
using System.Threading.Tasks;

namespace Mitero.Services
{
    /// <summary>
    /// StartLoop must run before uploads queued with EnqueueUpload are processed.
    /// </summary>
    public interface IUploadService
    {
        void StartLoop();
        void StopLoop();
        void EnqueueUpload(SendSpecification info);
        /// <summary>
        /// Upload the files.
        /// </summary>
        /// <param name="files">The Exposed Data objects that describe the uploded files.</param>
        /// <param name="expiration">The URL Expiration</param>
        /// <param name="uploadTo">Access the files after upload if this is null. Otherwise, navigate to the new folder id contained in the URI</param>
        /// <returns>The <see cref="UploadResult"/></returns>
        Task<UploadResult> UploadAsync(IEnumerable<SFFileInfo> files, DateTime expiration,
            Uri uploadTo, bool logUpload = false, SendShareInfo sendShareInfo = null, ZoneService? zoneService = null);

        /// <summary>
        /// Uploads a zip file containing exported log and/or dump file for Outlook and items relating to the plugin product  
        /// </summary>
        /// <param name="errorMessage">string describing the exception thrown</param>
        /// <returns>string containing the redirect url</returns>
        Task<string> UploadErrorLogsAsync(string errorMessage);
    }
}
