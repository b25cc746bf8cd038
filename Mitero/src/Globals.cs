using System;
using System.IO;
using System.Text;

namespace Mitero
{
    /// <summary>
    /// Process-wide paths and values of the add-in.
    /// </summary>
    public static class Globals
    {
        /// <summary>
        /// When set, this folder replaces the user's roaming application data folder as the base of
        /// <see cref="AppDataPath"/> (used by tests and by hosts that must not touch the profile).
        /// </summary>
        public const string AppDataOverrideVariable = "MITERO_APPDATA";

        private const string AppFolderName = "Mitero";

        /// <summary>
        /// The add-in's folder for settings, logs and temporary share folders. It sits in the roaming
        /// application data folder, where the older add-in folders moved by WorkspaceHelper lived.
        /// Read on every access, so a change of the override variable takes effect at once.
        /// </summary>
        public static string AppDataPath
        {
            get
            {
                var baseFolder = Environment.GetEnvironmentVariable(AppDataOverrideVariable);
                if (string.IsNullOrWhiteSpace(baseFolder))
                {
                    baseFolder = Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData);
                }

                return Path.Combine(baseFolder, AppFolderName);
            }
        }

        /// <summary>
        /// The file the add-in assembly was loaded from, taken from its code base so that a shadow
        /// copy made by the host still points at the installed file and its .config.
        /// </summary>
        public static string AssemblyLocalFilePath
        {
            get
            {
                var assembly = typeof(Globals).Assembly;
                return Uri.TryCreate(assembly.CodeBase, UriKind.Absolute, out var uri) && uri.IsFile
                    ? uri.LocalPath
                    : assembly.Location;
            }
        }

        /// <summary>
        /// Extra entropy for DPAPI; a new array on each read so callers cannot change it.
        /// </summary>
        public static byte[] DpapiEntropy => Encoding.UTF8.GetBytes("Mitero.Settings.Dpapi");

        public static Version Version => typeof(Globals).Assembly.GetName().Version;
    }
}
