using System.IO;

namespace Mitero.Extensions
{
    public static class FileInfoExtensions
    {
        /// <summary>
        /// True when the file can be opened for reading now; false while another program holds it
        /// locked (or it is missing or unreadable).
        /// </summary>
        public static bool CanOpenFile(this FileInfo file)
        {
            try
            {
                using (file.Open(FileMode.Open, FileAccess.Read, FileShare.Read))
                {
                    return true;
                }
            }
            catch (IOException)
            {
                return false;
            }
            catch (System.UnauthorizedAccessException)
            {
                return false;
            }
        }
    }
}
