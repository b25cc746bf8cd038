/*
 * Declares a disposable factory that hands out a remote reporting service.
 */
using System;

namespace Mitero.Services.Reporting
{
    public interface IRemoteReportingServiceFactory : IDisposable
    {
        IRemoteReportingService GetInstance();
    }
}
