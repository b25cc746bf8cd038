/*
 * Writes every file in a directory that matches a search pattern into a new zip archive. Each
 * entry is named after the file alone, and the method logs either success or the error.
 */
using System;
using System.IO;
using System.IO.Compression;
using System.Threading.Tasks;

namespace Mitero.Helpers
{
    public class ZipHelper
    {
        public static async Task ZipDirectoryByExtension(string outputFile, DirectoryInfo sourceDirectory, string filesSelectionCriteria)
        {
            try
            {
                // Create truncates an existing file, so no trailing bytes from an earlier
                // archive remain after the new one.
                using (FileStream zipToOpen = new FileStream(outputFile, FileMode.Create))
                {
                    using (ZipArchive archive = new ZipArchive(zipToOpen, ZipArchiveMode.Create))
                    {
                        var filesToZip = sourceDirectory.EnumerateFiles(filesSelectionCriteria);

                        foreach (var fileToZip in filesToZip)
                        {
                            // FileShare.ReadWrite allows reading files that another process still
                            // has open for writing, such as active logs. The copy holds their
                            // content as it is at the time of reading.
                            using (FileStream txtStream = new FileStream(fileToZip.FullName, FileMode.Open, FileAccess.Read, FileShare.ReadWrite))
                            {
                                // EnumerateFiles searches only the top directory, so entry names
                                // have no folder part and cannot repeat.
                                ZipArchiveEntry readmeEntry = archive.CreateEntry(fileToZip.Name);
                                using (Stream writer = readmeEntry.Open())
                                {
                                    await txtStream.CopyToAsync(writer);
                                }
                            }
                        }
                    }
                }

                LoggingHelper.LoggingService.Info($"Created {outputFile} file with the logs.");
            }
            catch (Exception e)
            {
                // Errors are logged, not rethrown, so the returned task completes normally even on
                // failure, and a partly written archive may remain.
                LoggingHelper.LoggingService.Error(e, $"Error occured during an attempt to zip the log files at {outputFile}.");
            }
        }
    }
}
