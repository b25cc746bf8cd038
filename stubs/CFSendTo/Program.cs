// Stands in for CFSendTo.exe, the program beside the add-in that Windows Explorer's "Send To" menu
// runs with the chosen files. Only what its callers use:
//   /i        puts the shortcut into the user's SendTo folder (HKCU ...\Explorer\Shell Folders, value
//             SendTo, else User Shell Folders), named as the add-in checks. This machine has no shell
//             links: the shortcut is a plain file that names the program it runs.
//   /w PID    asks Outlook (process PID) for a new mail window. The example host takes commands on its
//             standard input only, so it cannot be told from here: nothing is done.
//   FILE...   leaves the shell message for the files where the add-in reads it at its next new mail
//             window: <app data>/Mitero/marker.dat, JSON with LocalFilePaths (MITERO_APPDATA replaces
//             <app data>, as in the add-in's Globals).
using System;
using System.IO;
using Microsoft.Win32;
using Newtonsoft.Json;

namespace CFSendTo
{
    public static class Program
    {
        const string ShortcutName = "Mail recipient (Mitero).lnk";
        const string ShellFolders = @"Software\Microsoft\Windows\CurrentVersion\Explorer\";

        public static int Main(string[] args)
        {
            if (args.Length > 0 && args[0] == "/i")
            {
                string exe = typeof(Program).Assembly.Location;
                var folder = Registry.CurrentUser.OpenSubKey(ShellFolders + "Shell Folders")?.GetValue("SendTo")
                    ?? Registry.CurrentUser.OpenSubKey(ShellFolders + "User Shell Folders").GetValue("SendTo");
                File.WriteAllText(Path.Combine(folder.ToString(), ShortcutName), exe + Environment.NewLine);
            }
            else if (args.Length > 0 && args[0] != "/w")
            {
                string baseFolder = Environment.GetEnvironmentVariable("MITERO_APPDATA");
                if (string.IsNullOrWhiteSpace(baseFolder))
                {
                    baseFolder = Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData);
                }

                string appData = Path.Combine(baseFolder, "Mitero");
                Directory.CreateDirectory(appData);
                File.WriteAllText(Path.Combine(appData, "marker.dat"), JsonConvert.SerializeObject(new { LocalFilePaths = args }));
            }

            return 0;
        }
    }
}
