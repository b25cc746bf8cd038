/*
 * Declares a disposable remote reporting client that accepts metadata and sends exceptions with a
 * fatal flag and optional extra data.
 */
using System;
using System.Collections.Generic;

namespace Mitero.Services.Reporting
{
    /// <summary>
    /// Calls the remote reporting service Sentry
    /// </summary>
    public interface IRemoteReportingService :  IDisposable
    {
        void SetMetadata(KeyValuePair<string, string> metadata);
        void SetMetadata(string key, string value);
        void Send(Exception exception, bool isFatal, Dictionary<string, string> extraLogData = null);

    }
}
