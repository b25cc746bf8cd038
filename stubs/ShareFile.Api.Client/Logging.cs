// Stands in for the cloud API client (ShareFile.Api.Client): the logger the client writes to.
using System;

namespace ShareFile.Api.Client.Logging
{
    /// <summary>
    /// Single levels plus the aggregate ones (each includes the levels above it); Info/DEBUG are
    /// the normal user level, VERBOSE the troubleshooting one.
    /// </summary>
    [Flags]
    public enum LogLevel
    {
        None = 0,
        Trace = 1,
        Debug = 2,
        Information = 4,
        Warning = 8,
        Error = 16,
        Critical = 32,
        TraceLevel = Trace,
        DebugLevel = Debug,
        Info = Information,
        DEBUG = Information,
        VERBOSE = Trace,
        ContractFailures = Critical,
        Errors = Error | ContractFailures,
        Warnings = Warning | Errors,
        Default = Information | Warnings,
        HighDetails = Debug | Default,
        FullDetails = Trace | HighDetails,
    }

    public interface ILogger
    {
        LogLevel LogLevel { get; set; }
        bool LogCallerMember { get; }
        void Trace(string message);
        void Trace(Exception exception, string message);
        void Debug(string message);
        void Debug(Exception exception, string message);
        void Info(string message);
        void Info(Exception exception, string message);
        void Warn(string message);
        void Warn(Exception exception, string message);
        void Error(string message);
        void Error(Exception exception, string message);
        void Fatal(string message);
        void Fatal(Exception exception, string message);
    }
}
