using System;
using System.Collections.Generic;
using System.IO.Abstractions;
using System.Linq;
using System.Reflection;
using System.Text;
using System.Text.Json;
using Newtonsoft.Json;
using Sentry;

namespace Mitero.Services.Reporting
{
    /// <summary>
    /// Keeps each queued message as one JSON file in a folder under the add-in's data folder, named
    /// so that reading returns the messages in the order they were queued. Messages the reporting
    /// library can write itself (<see cref="ISentryJsonSerializable"/> with a static FromJson) are
    /// stored in its own format; anything else goes through Json.NET.
    /// </summary>
    public class OfflineErrorLogStore<T> : IOfflineErrorLogStore<T>
    {
        private const string LogPrefix = "[OfflineErrorLogStore]";
        private const string FileExtension = ".json";

        private static readonly MethodInfo FromJsonMethod =
            typeof(ISentryJsonSerializable).IsAssignableFrom(typeof(T))
                ? typeof(T).GetMethod("FromJson", BindingFlags.Public | BindingFlags.Static, null, new[] { typeof(JsonElement) }, null)
                : null;

        private readonly ILoggingService loggingService;
        private readonly IFileSystem fileSystem;
        private readonly string directory;
        private readonly object gate = new object();

        public OfflineErrorLogStore(ILoggingService loggingService, IFileSystem fileSystem, string dirName)
        {
            this.loggingService = loggingService;
            this.fileSystem = fileSystem;
            directory = fileSystem.Path.Combine(Globals.AppDataPath, dirName);
        }

        /// <summary>
        /// A message that cannot be written is logged and dropped, so reporting never fails its caller.
        /// </summary>
        public void Queue(T message)
        {
            try
            {
                var fileName = $"{DateTime.UtcNow.Ticks:D19}-{Guid.NewGuid():N}{FileExtension}";
                lock (gate)
                {
                    fileSystem.Directory.CreateDirectory(directory);
                    fileSystem.File.WriteAllBytes(fileSystem.Path.Combine(directory, fileName), Serialize(message));
                }
            }
            catch (Exception ex)
            {
                loggingService.Error(ex, $"{LogPrefix} Could not store an offline message in {directory}");
            }
        }

        /// <summary>
        /// Every stored file is read and deleted; one that cannot be read is logged and deleted too.
        /// </summary>
        public IEnumerable<T> GetOfflineMessages()
        {
            var messages = new List<T>();
            lock (gate)
            {
                if (!fileSystem.Directory.Exists(directory))
                {
                    return messages;
                }

                foreach (var file in fileSystem.Directory.GetFiles(directory, "*" + FileExtension).OrderBy(f => f, StringComparer.Ordinal))
                {
                    try
                    {
                        messages.Add(Deserialize(fileSystem.File.ReadAllBytes(file)));
                    }
                    catch (Exception ex)
                    {
                        loggingService.Error(ex, $"{LogPrefix} Dropping unreadable offline message {file}");
                    }

                    try
                    {
                        fileSystem.File.Delete(file);
                    }
                    catch (Exception ex)
                    {
                        loggingService.Error(ex, $"{LogPrefix} Could not delete offline message {file}");
                    }
                }
            }

            return messages;
        }

        private static byte[] Serialize(T message)
        {
            if (FromJsonMethod != null)
            {
                using (var stream = new System.IO.MemoryStream())
                {
                    using (var writer = new Utf8JsonWriter(stream))
                    {
                        ((ISentryJsonSerializable)message).WriteTo(writer, null);
                    }

                    return stream.ToArray();
                }
            }

            return Encoding.UTF8.GetBytes(JsonConvert.SerializeObject(message));
        }

        private static T Deserialize(byte[] content)
        {
            if (FromJsonMethod != null)
            {
                using (var document = JsonDocument.Parse(content))
                {
                    return (T)FromJsonMethod.Invoke(null, new object[] { document.RootElement.Clone() });
                }
            }

            return JsonConvert.DeserializeObject<T>(Encoding.UTF8.GetString(content));
        }
    }
}
