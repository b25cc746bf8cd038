/*
 * Extends a sequence of share-info objects with a bulk Clean that checks both arguments for null,
 * then calls Clean on each element with the same mail item.
 */
using System;
using System.Collections.Generic;
using Microsoft.Office.Interop.Outlook;

namespace Mitero.ShareInfo
{
    internal static class ShareInfoBaseExtensions
    {
        /// <summary>
        /// Clean the list of info.
        /// </summary>
        /// <param name="shareInfoList">List of <see cref="ShareInfoBase"/> object.</param>
        /// <param name="item">Email item.</param>
        public static void Clean(this IEnumerable<ShareInfoBase> shareInfoList, MailItem item)
        {
            if (shareInfoList == null)
            {
                throw new ArgumentNullException("shareInfoList");
            }

            if (item == null)
            {
                throw new ArgumentNullException("item");
            }

            // Both checks run before the loop, so a null item throws before any element is
            // cleaned; an empty sequence does nothing.
            foreach (ShareInfoBase shareInfo in shareInfoList)
            {
                shareInfo.Clean(item);
            }
        }
    }
}
