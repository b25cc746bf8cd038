/*
 * Builds description strings for the host: the Outlook version with process bitness, the Windows
 * release name, and the installed .NET Framework 4.x level. InitializeOutlookVersion must run
 * before the three Outlook properties are read. It stores the raw version and derives the enum and
 * display string from its leading major number. The Windows string combines the registry version
 * and build with the Environment platform. The .NET level is read once from the registry and
 * cached. SafeParse fills missing version parts with zero.
 */
using System;
using System.Text;
using Microsoft.Win32;

namespace Mitero.Helpers
{
    public static class VersionHelper
    {
        /// <summary>
        /// Declared from oldest to newest, so the values can be compared in order; GetDotNetVersion
        /// picks one from the registry Release number.
        /// </summary>
        public enum DotNetVersion
        {
            Version40OrEarlier,
            Version45,
            Version451,
            Version452,
            Version46,
            Version461,
            Version462,
            Version47,
            Version471,
            Version472,
            Version48OrLater
        }
        
        public static string RawOutlookVersion { get; private set; }
        public static OutlookVersion OutlookVersion { get; private set; }
        public static string OutlookVersionString { get; private set; }

        /// <summary>
        /// Call this before reading the properties below, which hold their default values until
        /// then. A null argument throws at StartsWith in ConvertToOutlookVersionEnum, though
        /// GetOutlookVersionString on its own accepts null.
        /// </summary>
        public static void InitializeOutlookVersion(string outlookVersion)
        {
            RawOutlookVersion = outlookVersion;
            OutlookVersion = ConvertToOutlookVersionEnum(RawOutlookVersion);
            OutlookVersionString = GetOutlookVersionString(RawOutlookVersion);
        }        

        private static OutlookVersion ConvertToOutlookVersionEnum(string version)
        {
            var ol_version = OutlookVersion.Unknown;

            // Only the leading characters are tested, so "16.0.1234.1000" maps to Outlook2016,
            // while "13..." or any unlisted major stays Unknown.
            if (version.StartsWith("11"))
            {
                ol_version = OutlookVersion.Outlook2003;
            }
            else if (version.StartsWith("12"))
            {
                ol_version = OutlookVersion.Outlook2007;
            }
            else if (version.StartsWith("14"))
            {
                ol_version = OutlookVersion.Outlook2010;
            }
            else if (version.StartsWith("15"))
            {
                ol_version = OutlookVersion.Outlook2013;
            }
            else if (version.StartsWith("16"))
            {
                ol_version = OutlookVersion.Outlook2016;
            }

            return ol_version;
        }

        private static string GetOutlookVersionString(string olVersion)
        {
            if (string.IsNullOrEmpty(olVersion)) return string.Empty;

            string dotOfficeVersion = null;

            if (olVersion.StartsWith("11"))
            {
                dotOfficeVersion = "Outlook 2003";
            }
            else if (olVersion.StartsWith("12"))
            {
                dotOfficeVersion = "Outlook 2007";
            }
            else if (olVersion.StartsWith("14"))
            {
                dotOfficeVersion = "Outlook 2010";
            }
            else if (olVersion.StartsWith("15"))
            {
                dotOfficeVersion = "Outlook 2013";
            }
            else if (olVersion.StartsWith("16"))
            {
                dotOfficeVersion = "Outlook 2016";
            }
            else
            {
                dotOfficeVersion = "Unknown Outlook version";
            }

            // The bitness here is that of the current process, not the OS, giving for example
            // "Outlook 2016 32-bit (16.0.1234.1000)".
            var truebitness = Environment.Is64BitProcess ? "64-bit" : "32-bit";
            return dotOfficeVersion + " " + truebitness + " (" + olVersion + ")";
        }

        public static string GetWindowsOsVersionString()
        {
            try
            {
                string sOS = null;
                string sSubVer = null;
                // Here the bitness describes the operating system, unlike the Outlook string,
                // which uses the process.
                string bitness = Environment.Is64BitOperatingSystem ? "64-bit" : "32-bit";
                string osVersion = RegistryHelper.GetOsVersion();
                string osBuild = RegistryHelper.GetOsBuild();

                var parsedVersion = SafeParse(osVersion);

                switch (Environment.OSVersion.Platform)
                {
                    // This branch applies only on the Win32Windows platform, and Minor comes from
                    // the registry value: 4.10 gives "98", or "98SE" when the runtime revision is
                    // 2222.
                    case PlatformID.Win32Windows:
                        sSubVer = Environment.OSVersion.VersionString;
                        switch (parsedVersion.Minor)
                        {
                            case 0:
                                sOS = "95";
                                break;
                            case 10:
                                if (Environment.OSVersion.Version.Revision.ToString() == "2222")
                                {
                                    sOS = "98SE";
                                }
                                else
                                {
                                    sOS = "98";
                                }
                                break;
                            case 90:
                                sOS = "ME";
                                break;
                        }
                        break;
                    case PlatformID.Win32NT:
                        // Built from the registry values rather than from Environment.OSVersion;
                        // version "10.0" with build "19045" gives "Microsoft Windows NT
                        // 10.0.19045.0".
                        sSubVer =  $"Microsoft Windows NT {osVersion}.{osBuild}.0";
                        switch (parsedVersion.Major)
                        {
                            case 3:
                                sOS = "NT 3.51";
                                break;
                            case 4:
                                sOS = "NT 4.0";
                                break;
                            case 5:
                                if (parsedVersion.Minor == 0)
                                {
                                    sOS = "2000";
                                }
                                else
                                {
                                    sOS = "XP";
                                }
                                break;
                            case 6:
                                if (parsedVersion.Minor == 0)
                                {
                                    sOS = "Vista";
                                }
                                else if (parsedVersion.Minor == 1)
                                {
                                    sOS = "7";
                                }
                                else if (parsedVersion.Minor == 2)
                                {
                                    sOS = "8";
                                }
                                else
                                {
                                    // Any 6.x minor above 2 is reported as 8.1.
                                    sOS = "8.1";
                                }
                                break;
                            // Every 10.x version is reported as 10; any major not listed leaves
                            // sOS null.
                            case 10:
                                sOS = "10";
                                break;
                        }
                        break;
                }

                // A platform or version with no match leaves sOS null, and the shorter fallback
                // string below is returned instead.
                if (!string.IsNullOrEmpty(sOS))
                {
                    // Adding extra spaces between words - like "Windows 7" to make the log messages look nice
                    var sb = new StringBuilder("Windows ");
                    sb.Append(sOS).Append(" ");
                    sb.Append(bitness).Append(" ");
                    if (Environment.OSVersion.ServicePack != null)
                    {
                        sb.Append(Environment.OSVersion.ServicePack).Append(" ");
                    }
                    sb.Append("(").Append(sSubVer).Append(")");
                    return sb.ToString();
                }

                return $"{Environment.OSVersion.VersionString} {bitness}";
            }
            catch
            {
                // Any exception, for example from the registry reads, gives the plain runtime
                // version string.
                return Environment.OSVersion.VersionString;
            }
        }

        /// <summary>
        /// Cache for GetDotNetVersion; it stays null until the first call computes it.
        /// </summary>
        private static DotNetVersion? dotNetVersion;

        public static DotNetVersion GetDotNetVersion()
        {
            // The result is cached after the first call, so a framework installed later is seen
            // only after the process restarts.
            if (dotNetVersion != null) return dotNetVersion.Value;

            // Reads the 32-bit registry view of HKLM. A missing subkey gives null, which the ?.
            // below treats the same as a missing Release value, giving Version40OrEarlier.
            using (var ndpKey = RegistryKey
                .OpenBaseKey(RegistryHive.LocalMachine, RegistryView.Registry32)
                .OpenSubKey(@"SOFTWARE\Microsoft\NET Framework Setup\NDP\v4\Full\"))
            {
                if (ndpKey?.GetValue("Release") != null)
                {
                    // The cast to int needs an integer registry value. Thresholds are tested from
                    // the highest down: 461814 is below 528040 but at least 461808, so it gives
                    // Version472.
                    int releaseKey = (int)ndpKey.GetValue("Release");
                    if (releaseKey >= 528040) dotNetVersion = DotNetVersion.Version48OrLater;
                    else if (releaseKey >= 461808) dotNetVersion = DotNetVersion.Version472;
                    else if (releaseKey >= 461308) dotNetVersion = DotNetVersion.Version471;
                    else if (releaseKey >= 460798) dotNetVersion = DotNetVersion.Version47;
                    else if (releaseKey >= 394802) dotNetVersion = DotNetVersion.Version462;
                    else if (releaseKey >= 394254) dotNetVersion = DotNetVersion.Version461;
                    else if (releaseKey >= 393295) dotNetVersion = DotNetVersion.Version46;
                    else if (releaseKey >= 379893) dotNetVersion = DotNetVersion.Version452;
                    else if (releaseKey >= 378675) dotNetVersion = DotNetVersion.Version451;
                    else dotNetVersion = DotNetVersion.Version45;
                }
                else
                    dotNetVersion = DotNetVersion.Version40OrEarlier;
            }
            return dotNetVersion.Value;
        }

        public static Version SafeParse(string version)
        {
            if (Version.TryParse(version, out Version parsedVersion))
            {
                if (parsedVersion.Build < 0)
                {
                    return new Version(parsedVersion.Major, parsedVersion.Minor, 0, 0);
                }
                
                if (parsedVersion.Revision < 0)
                {
                   return new Version(parsedVersion.Major, parsedVersion.Minor, parsedVersion.Build, 0);
                }

                return parsedVersion;
            }

            return new Version(0, 0, 0, 0);
        }
    }
}
