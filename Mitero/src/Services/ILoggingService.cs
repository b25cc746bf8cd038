/*
 * Extends the API client's ILogger with one extra operation for migrating the log file.
 */
using ShareFile.Api.Client.Logging;

namespace Mitero.Services
{
    public interface ILoggingService : ILogger
    {
        void MigrateLogFile();
    }
}
