/*
 * Sends the application's log calls, including those made through the ShareFile client's logger
 * interface, to log4net. The constructor sets a global "LogPath" property and then loads
 * log4net.config from the application's base directory with file watching. Each level method picks
 * a logger named after a type: the declaring type of the method that threw the exception when it
 * can be found, otherwise a type read from the call stack. Sensitive data is removed from the
 * message before it is written. The LogLevel property reads and writes the root logger level of
 * the shared repository, so a change affects every logger.
 */
using log4net;
using log4net.Config;
using log4net.Core;
using log4net.Repository.Hierarchy;
using Mitero.Helpers;
using System;
using System.IO;
using System.Reflection;
using ShareFile.Api.Client.Logging;
using ILogger = ShareFile.Api.Client.Logging.ILogger;
using System.Diagnostics;
using System.Runtime.CompilerServices;

namespace Mitero.Services
{
  [DebuggerStepThrough]
  public class LoggingService : ILoggingService, ILogger
  {
    /// <summary>
    /// Overwritten on every write with the logger for that call's type, so it only ever holds the
    /// most recently used one.
    /// </summary>
    private ILog log;
    private const string Log4NetConfigFile = "log4net.config";
    public bool LogCallerMember => false;

    public LoggingService(string fileName)
    {
      // Set before ConfigureAndWatch so the value is already in place when the configuration
      // builds its appenders; for a fileName of "app.log" the path is Globals.AppDataPath combined
      // with "app.log".
      log4net.GlobalContext.Properties["LogPath"] = Path.Combine(Globals.AppDataPath, fileName);
      // ConfigureAndWatch applies the file again whenever it changes on disk, so editing
      // log4net.config next to the executable changes logging without a restart.
      XmlConfigurator.ConfigureAndWatch(new FileInfo(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, Log4NetConfigFile)));
    }

    public LogLevel LogLevel
    {
      // Only the root level is read, so a level set on an individual logger in the config is not
      // reflected here.
      get => LoggingHelper.ConvertLog4NetLevelToLogLevel(((Hierarchy)log4net.LogManager.GetRepository()).Root.Level);
      set => UpdateLoggingLevel(value);
    }

    /// <summary>
    /// Information maps to Info, Warning to Warn and Critical to Fatal; None and any value not
    /// listed turn logging off. The new root level is followed by a ConfigurationChanged event so
    /// repository listeners see the change.
    /// </summary>
    public static void UpdateLoggingLevel(LogLevel newLevel)
    {
      var newLoggingLevel = log4net.Core.Level.Off;
      switch (newLevel)
      {
        case LogLevel.None:
          newLoggingLevel = log4net.Core.Level.Off;
          break;
        case LogLevel.Trace:
          newLoggingLevel = log4net.Core.Level.Trace;
          break;
        case LogLevel.Debug:
          newLoggingLevel = log4net.Core.Level.Debug;
          break;
        case LogLevel.Information:
          newLoggingLevel = log4net.Core.Level.Info;
          break;
        case LogLevel.Warning:
          newLoggingLevel = log4net.Core.Level.Warn;
          break;
        case LogLevel.Error:
          newLoggingLevel = log4net.Core.Level.Error;
          break;
        case LogLevel.Critical:
          newLoggingLevel = log4net.Core.Level.Fatal;
          break;
        default:
          newLoggingLevel = log4net.Core.Level.Off;
          break;
      }

      ((Hierarchy)log4net.LogManager.GetRepository()).Root.Level = newLoggingLevel;
      ((log4net.Repository.LoggerRepositorySkeleton)log4net.LogManager.GetRepository()).RaiseConfigurationChanged(EventArgs.Empty);
    }

    [DebuggerStepThrough]
    public void Error(Exception exception, string message)
    {
      // When the exception's TargetSite has a declaring type, the logger is named after the type
      // that threw rather than the caller of this method.
      if (HasDeclaringType(exception))
        Log(LogLevel.Error, exception.TargetSite.DeclaringType, exception, message);
      else
        Log(LogLevel.Error, 1, exception, message);
    }

    [DebuggerStepThrough]
    public void Error(string message)
    {
      // A skip of 3 counts GetDeclaringTypeFromStackFrame, the private Log overload and this
      // method, so frame 3 is the code that called Error.
      Log(LogLevel.Error, 3, null, message);
    }

    [DebuggerStepThrough]
    public void Debug(Exception exception, string message)
    {
      if (HasDeclaringType(exception))
        Log(LogLevel.Debug, exception.TargetSite.DeclaringType, exception, message);
      else
        Log(LogLevel.Debug, 1, exception, message);
    }

    [DebuggerStepThrough]
    public void Debug(string message)
    {
      Log(LogLevel.Debug, 3, null, message);
    }

    [DebuggerStepThrough]
    public void Fatal(Exception exception, string message)
    {
      if (HasDeclaringType(exception))
        Log(LogLevel.Critical, exception.TargetSite.DeclaringType, exception, message);
      else
        Log(LogLevel.Critical, 1, exception, message);
    }

    [DebuggerStepThrough]
    public void Fatal(string message)
    {
      Log(LogLevel.Critical, 3, null, message);
    }

    [DebuggerStepThrough]
    public void Info(Exception exception, string message)
    {
      if (HasDeclaringType(exception))
        Log(LogLevel.Information, exception.TargetSite.DeclaringType, exception, message);
      else
        Log(LogLevel.Information, 1, exception, message);
    }

    [DebuggerStepThrough]
    public void Info(string message)
    {
      Log(LogLevel.Information, 3, null, message);
    }

    [DebuggerStepThrough]
    public void Warn(Exception exception, string message)
    {
      if (HasDeclaringType(exception))
        Log(LogLevel.Warning, exception.TargetSite.DeclaringType, exception, message);
      else
        Log(LogLevel.Warning, 1, exception, message);
    }

    [DebuggerStepThrough]
    public void Warn(string message)
    {
      Log(LogLevel.Warning, 3, null, message);
    }

    [DebuggerStepThrough]
    public void Trace(string message)
    {
      Log(LogLevel.Trace, 3, null, message);
    }

    [DebuggerStepThrough]
    public void Trace(Exception exception, string message)
    {
      if (HasDeclaringType(exception))
        Log(LogLevel.Trace, exception.TargetSite.DeclaringType, exception, message);
      else
        Log(LogLevel.Trace, 1, exception, message);
    }

    private void Log(LogLevel logLevel, int skipStackFrames, Exception exception, string message)
    {
      var callingType = GetDeclaringTypeFromStackFrame(skipStackFrames);
      Log(logLevel, callingType, exception, message);
    }

    private void Log(LogLevel logLevel, Type callingType, Exception exception, string message)
    {
      log = log4net.LogManager.GetLogger(callingType);
      message = LoggingHelper.RemoveSensitiveData(message);
      switch (logLevel)
      {
        // log4net's ILog has no Trace method, so Trace messages are written at Debug level and
        // appear whenever Debug is enabled.
        case LogLevel.Trace:
          log.Debug(message, exception);
          break;

        case LogLevel.Debug:
          log.Debug(message, exception);
          break;

        case LogLevel.Information:
          log.Info(message, exception);
          break;

        case LogLevel.Warning:
          log.Warn(message, exception);
          break;

        case LogLevel.Error:
          log.Error(message, exception);
          break;

        case LogLevel.Critical:
          log.Fatal(message, exception);
          break;

        // Unlisted levels, including None, are written as errors here, whereas UpdateLoggingLevel
        // treats None as turning logging off.
        default:
          log.Error(message, exception);
          break;
      }
    }

    /// <summary>
    /// If no method or declaring type can be read from the frame, the logger is named after
    /// System.Diagnostics.Process.
    /// </summary>
    private Type GetDeclaringTypeFromStackFrame(int skipFrames)
    {
      var frame = new StackFrame(skipFrames);
      var method = frame?.GetMethod();
      return method?.DeclaringType ?? Process.GetCurrentProcess().GetType();
    }

    /// <summary>
    /// Returns false for a null exception, for one whose TargetSite is null (for example, one
    /// created but never thrown), and for a target method with no declaring type.
    /// </summary>
    private bool HasDeclaringType(Exception exception)
    {
      if (exception == null)
      {
        return false;
      }

      if (exception.TargetSite == null)
      {
        return false;
      }

      return exception.TargetSite.DeclaringType != null;
    }

    public void MigrateLogFile()
    {
      LoggingHelper.MigrateLogFile();
    }
  }
}
