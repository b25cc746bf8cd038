/*
 * Offers two file checks: adding up the sizes of the files that exist, where a path that throws is
 * logged and left out of the total, and testing whether a file can be opened for reading.
 */
using System;
using System.Collections.Generic;
using System.IO;

namespace Mitero.Helpers
{
    public static class FileHelper
    {
        public static long SumFileSizes(IEnumerable<string> filePaths)
        {
            if (filePaths == null)
                throw new ArgumentNullException("filePaths");

            long total = 0;

            foreach (var file in filePaths)
            {
                try
                {
                    var fileInfo = new FileInfo(file);
                    // Paths that do not exist add nothing; an invalid path string throws inside
                    // the try and is only logged.
                    if (fileInfo.Exists)
                        total += fileInfo.Length;
                }
                catch(Exception e)
                {
                    LoggingHelper.LoggingService.Error(e,"Error checking file size");
                }
            }

            return total;
        }

        public static bool CanOpenFile(FileInfo fi)
        {
            try
            {
                // FileShare.Read makes the open fail while another process holds the file open for
                // writing. The stream is closed at once, and any exception, including one from a
                // null fi, gives false.
                using (var stream = fi.Open(FileMode.Open, FileAccess.Read, FileShare.Read))
                {
                }
                return true;
            }
            catch
            {
                return false;
            }
        }
    }
}
