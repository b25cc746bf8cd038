/*
 * Supplies a device id that is worked out on the first read and then cached in a field, with every
 * get and set taking the same lock. The first read prefers the file, then a non-blank registry
 * value, then a new GUID, and writes the result back to each store that lacked it or held
 * something else. The setter overwrites the cache and both stores together. File errors are logged
 * rather than thrown, so a failed read or write only costs persistence, not the id itself.
 */
using System;
using System.IO;
using Mitero.Services;

namespace Mitero.Settings
{
    /// <summary>
    /// The id this device is known by. Kept in a file and in the registry; the file wins, the registry
    /// restores a lost file, and a new id is made when neither holds one.
    /// </summary>
    public class DeviceIdProvider : IDeviceIdProvider
    {
        private const string LogPrefix = "[DeviceIdProvider]";

        private readonly ILoggingService loggingService;
        private readonly IRegistryService registryService;
        private readonly string path;
        private readonly object sync = new object();
        /// <summary>
        /// Null until the first get resolves it; after that, neither store is read again.
        /// </summary>
        private string deviceId;

        public DeviceIdProvider(ILoggingService loggingService, IRegistryService registryService, string path)
        {
            this.loggingService = loggingService ?? throw new ArgumentNullException(nameof(loggingService));
            this.registryService = registryService ?? throw new ArgumentNullException(nameof(registryService));
            this.path = path ?? throw new ArgumentNullException(nameof(path));
        }

        public string DeviceId
        {
            get
            {
                lock (sync)
                {
                    if (deviceId == null)
                    {
                        var fromFile = ReadFile();
                        var fromRegistry = registryService.DeviceId;
                        // Example: with no usable file and "abc" in the registry, the result is
                        // "abc". With both empty, a new GUID is made.
                        deviceId = fromFile ?? (string.IsNullOrWhiteSpace(fromRegistry) ? Guid.NewGuid().ToString() : fromRegistry);

                        if (fromFile == null)
                        {
                            WriteFile(deviceId);
                        }

                        // This also runs when the file's id differs from the registry's, so a
                        // stale registry value is overwritten by the file's id.
                        if (fromRegistry != deviceId)
                        {
                            registryService.DeviceId = deviceId;
                        }
                    }

                    return deviceId;
                }
            }
            set
            {
                lock (sync)
                {
                    deviceId = value;
                    WriteFile(value);
                    registryService.DeviceId = value;
                }
            }
        }

        private string ReadFile()
        {
            try
            {
                if (File.Exists(path))
                {
                    var text = File.ReadAllText(path).Trim();
                    // Content made only of whitespace counts as no id, so a blank file is replaced
                    // by the registry value or a new id.
                    return text.Length > 0 ? text : null;
                }
            }
            catch (Exception ex)
            {
                loggingService.Error(ex, $"{LogPrefix} Unable to read the device id from {path}.");
            }

            return null;
        }

        private void WriteFile(string value)
        {
            try
            {
                Directory.CreateDirectory(Path.GetDirectoryName(path));
                // A null value is written as empty text, which ReadFile later treats as no id.
                File.WriteAllText(path, value ?? string.Empty);
            }
            catch (Exception ex)
            {
                loggingService.Error(ex, $"{LogPrefix} Unable to write the device id to {path}.");
            }
        }
    }
}
