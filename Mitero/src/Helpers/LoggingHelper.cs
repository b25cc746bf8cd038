/*
 * Maps log4net levels to the application's LogLevel values and removes personal fields from JSON
 * before it is logged. AssembleLogData serializes an object to JSON and passes it to
 * RemoveSensitiveData. That parses the text and walks every nested container, replacing the value
 * of any property whose lower-cased name is in the blacklist with a fixed marker. The logging
 * service is resolved from the service locator on first use and cached in a static field. Users
 * see only two levels, and GetCurrentLogLevel reports Trace only when the root log4net level maps
 * to FullDetails.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using ShareFile.Api.Client.Logging;
using log4net.Util;
using log4net;
using Mitero.Services;
using Mitero.Settings.Legacy;
using log4net.Repository.Hierarchy;
using Level = log4net.Core.Level;

namespace Mitero.Helpers
{
    using Log4NetLogLevel = log4net.Core.Level;
    using Json = Newtonsoft.Json;
    using NewtonsoftLinq = Newtonsoft.Json.Linq;

    [DebuggerStepThrough]
    public static class LoggingHelper
    {
        /// <summary>
        /// Property names whose values are redacted. IsBlackListed lower-cases a name before the
        /// lookup, so "Email" and "EMAIL" both match the "email" entry.
        /// </summary>
        private static readonly HashSet<string> blacklist = new HashSet<string>()
        {
            "fullname", 
            "firstname", 
            "lastname", 
            "email", 
            "emailaddress", 
            "username", 
            "fullnameshort", 
            "name", 
            "filename", 
            "creatorfirstname", 
            "creatorlastname", 
            "creatornameshort", 
            "company",
            "password",
            "sendinguser"
        };
        
        private const string Redacted = "REDACTED";

        private static ILoggingService loggingService;

        public static ILoggingService LoggingService
        {
            // Resolves the service from the locator on first access and returns the cached
            // instance after that.
            get { return loggingService ?? (loggingService = ServiceLocator.Current.GetInstance<ILoggingService>()); }
        }

        public static IEnumerable<UserLogLevel> GetLogLevelList()
        {
            return new List<UserLogLevel>
            {
                new UserLogLevel("Normal", LogLevel.Info),
                new UserLogLevel("Troubleshooting", LogLevel.Trace)
            };
        }

        public static LogLevel GetCurrentLogLevel()
        {
            // Reads the root logger level of the default log4net repository; the cast requires
            // that repository to be a Hierarchy.
            var currentLoggingLevel = ((Hierarchy)LogManager.GetRepository()).Root.Level;
            var convertedLogLevel = ConvertLog4NetLevelToLogLevel(currentLoggingLevel);
            // Reduces the detailed mapping to the two user choices. For example, a root level of
            // Debug maps to HighDetails and is reported as Info, while All or Trace maps to
            // FullDetails and is reported as Trace.
            return convertedLogLevel == LogLevel.FullDetails ? LogLevel.Trace : LogLevel.Info;
        }

        public static LogLevel ConvertLog4NetLevelToLogLevel(Log4NetLogLevel level)
        {
            //NOTE: had to bump the LogLevel values up in order to use the full enum name.  With the Flags overloading its no longer useful to access by value.
            if (level == Log4NetLogLevel.All || level == Log4NetLogLevel.Trace)
                return LogLevel.FullDetails;
            if (level == Log4NetLogLevel.Debug)
                return LogLevel.HighDetails;
            if (level == Log4NetLogLevel.Info)
                return LogLevel.Default;
            if (level == Log4NetLogLevel.Warn)
                return LogLevel.Warnings;
            if (level == Log4NetLogLevel.Error)
                return LogLevel.Errors;
            if (level == Log4NetLogLevel.Fatal)
                return LogLevel.ContractFailures;
            // Any level not tested above, such as Off, gives None.
            return LogLevel.None;
        }

        public static string AssembleLogData(object objectToSerialize)
        {
            try
            {
                // PreserveReferencesHandling.Objects writes $id and $ref markers, so graphs with
                // shared or cyclic references serialize instead of failing.
                var serializerSettings = new Json.JsonSerializerSettings
                {
                    PreserveReferencesHandling = Json.PreserveReferencesHandling.Objects
                };
                var jsonString = Json.JsonConvert.SerializeObject(objectToSerialize, Json.Formatting.None, serializerSettings);
                return RemoveSensitiveData(jsonString);
            }
            catch
            {
                // When serialization fails, the object's ToString text is logged as it is, with no
                // redaction.
                return @"Unable to Serialize object: " + objectToSerialize;
            }
        }

        public static string RemoveSensitiveData(string message)
        {
            // Text that is not JSON is returned unchanged. JSON text is parsed twice, once here
            // and again in RemoveSensitiveDataJson.
            if (IsJson(message))
                return RemoveSensitiveDataJson(message);

            return message;
        }

        private static bool IsJson(string data)
        {
            try
            {
                // Any valid JSON token counts here, including arrays and scalars.
                // RemoveSensitiveDataJson then redacts objects and arrays and returns anything else
                // unchanged.
                NewtonsoftLinq.JToken.Parse(data);
                return true;
            }
            catch
            {
                return false;
            }
        }

        private static string RemoveSensitiveDataJson(string json)
        {
            try
            {
                // Scalars parse to a JValue, not a JContainer, so they come back as given. Objects
                // and arrays are written back without indentation, so whitespace may differ from
                // the input.
                var deserialized = NewtonsoftLinq.JToken.Parse(json) as NewtonsoftLinq.JContainer;
                if (deserialized == null)
                    return json;
                RemoveSensitiveDataFromJObject(deserialized);
                return deserialized.ToString(Json.Formatting.None);
            }
            catch
            {
                return json;
            }
        }

        private static void RemoveSensitiveDataFromJObject(NewtonsoftLinq.JContainer token)
        {
            // Recursion passes through objects, arrays and properties. A blacklisted property has
            // its whole value replaced and nothing below it is visited:
            // {"user":{"Email":"a","id":1}} becomes {"user":{"Email":"REDACTED","id":1}}.
            var prop = token as NewtonsoftLinq.JProperty;
            if (prop != null && IsBlackListed(prop.Name))
            {
                prop.Value = Redacted;
                return;
            }
            // Only container children are visited, because primitive values carry no property
            // names to test.
            var children = token.Children().OfType<NewtonsoftLinq.JContainer>();
            foreach (var child in children)
            {
                RemoveSensitiveDataFromJObject(child);
            }
        }

        private static bool IsBlackListed(string name)
        {
            // ToLower uses the current culture.
            return blacklist.Contains(name.ToLower());
        }

        public static void SetLoggingLevel(LogLevel logLevel)
        {
            // Changes the level through the logging service rather than through log4net directly.
            LoggingService.LogLevel = logLevel;
        }

        public static void MigrateLogFile()
        {
            WorkspaceHelper.MigrateLogFile();
        }

        public static string GetLogFilePath()
        {
            // Gives null when the LogPath global property is unset or is not a string.
            return GlobalContext.Properties["LogPath"] as string;
        }
    }

    /// <summary>
    /// Pairs a display label with the level it selects; both are set once, in the constructor.
    /// </summary>
    public class UserLogLevel
    {
        public string DisplayName { get; private set; }

        public LogLevel LogLevel { get; private set; }

        public UserLogLevel(string displayName, LogLevel logLevel)
        {
            DisplayName = displayName;
            LogLevel = logLevel;
        }
    }
}
