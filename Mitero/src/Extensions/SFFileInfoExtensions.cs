using System;
using System.Collections.Generic;
using System.Linq;
using Mitero.ShareInfo;

namespace Mitero.Extensions
{
    public static class SFFileInfoExtensions
    {
        /// <summary>
        /// True when any of the files lives on a connector.
        /// </summary>
        public static bool HasConnectorItems(this IEnumerable<SFFileInfo> files)
        {
            return files != null && files.Any(file =>
                file?.Url != null && Uri.TryCreate(file.Url, UriKind.Absolute, out var uri) && uri.IsConnectorItem());
        }
    }
}
