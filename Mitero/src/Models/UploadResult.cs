using System;
using System.Collections.Generic;
using ShareFile.Api.Client.Models;

namespace Mitero.Models
{
    /// <summary>
    /// The items an upload created. The encrypted email message body is kept apart in EEItemUri.
    /// </summary>
    public class UploadResult
    {
        public Uri EEItemUri { get; set; }
        public List<Item> UploadedFiles { get; set; } = new List<Item>();
    }
}
