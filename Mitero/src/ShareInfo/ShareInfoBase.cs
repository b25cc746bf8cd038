/*
 * Holds the state shared by share kinds stored on an Outlook mail item: a temp id built from the
 * instance id and a random number, the share options, status and URL, and a per-share temp folder
 * under the app data path. Subclasses store themselves as JSON in a named user property through
 * the protected Save and Load helpers, and define cleanup and banner insertion.
 */
using System;
using System.IO;
using System.Text.RegularExpressions;
using System.Threading;
using Mitero.Extensions;
using Mitero.Helpers;
using Mitero.Mail;
using Mitero.Services;
using Microsoft.Office.Interop.Outlook;
using Newtonsoft.Json;
using Sentry;
using Exception = System.Exception;
using Random = System.Random;

namespace Mitero.ShareInfo {
    public abstract class ShareInfoBase
    {
        /// <summary>
        /// Matches "temp-", six digits, a dash and six digits; GenerateTempID fills the last part
        /// from GetRandomIdString.
        /// </summary>
        public static readonly Regex RegexTempID = new Regex(@"temp-[0-9]{6}\-[0-9]{6}");

        const string TempIdFormat = "temp-{0}-{1}";

        static readonly Random RandomIdGenerator = new Random();

        public abstract string Description { get; }

        [JsonIgnore]
        public string TempFolderPath => Path.Combine(Globals.AppDataPath, TempID);

        public string TempID { get; set; }

        public ShareOptions Options { get; set; }

        public ShareStatus Status { get; set; }

        public string SendingUser { get; set; }

        public string URL { get; set; }

        public string ApiUri { get; set; }

        public bool Sending { get; set; }

        /// <summary>
        /// Swaps every occurrence of TempID in the body for URL; nothing changes while URL still
        /// equals TempID.
        /// </summary>
        public void ReplaceTempId(MailItem item) {
            item.SetMailBody(item.GetMailBody().Replace(TempID, URL));
        }

        /// <summary>
        /// Returns null when the property is absent, or when reading or parsing it throws.
        /// </summary>
        protected static T Load<T>(MailItem item, string property) where T : class {
            if (item == null) {
                throw new ArgumentNullException(nameof(item));
            }

            T share = null;
            try {
                var json = item.GetUserProperty<string>(property);
                if (json == null) return share;
                share = JsonConvert.DeserializeObject<T>(json);
            }
            catch {
                share = null;
            }

            return share;
        }

        protected static void Remove(MailItem item, string property) {
            item.RemoveUserProperty(property);
        }

        protected static string GenerateTempID() {

            var instanceId = ServiceLocator.Current.GetInstance<ISettingsProvider>().PluginSettings.InstanceID;
            return string.Format(TempIdFormat, instanceId, GetRandomIdString());
        }

        protected void Save(MailItem item, string property) {
            var json = JsonConvert.SerializeObject(this, Formatting.None);
            item.SetUserProperty(property, json);
            LoggingHelper.LoggingService.Debug($"ShareInfoBase object save {json}");
        }

        /// <summary>
        /// Makes up to three attempts and sleeps one minute after each failure, the last one
        /// included; returns at once if the folder is already gone.
        /// </summary>
        protected void DeleteTempFolder() {
            if (!Directory.Exists(TempFolderPath)) return;

            var i = 1;
            while (i++ <= 3) {
                try {
                    LoggingHelper.LoggingService.Info($"Cleaning tempID {TempID}");

                    Directory.Delete(TempFolderPath, true);
                    break;
                }
                catch (Exception e) {
                    LoggingHelper.LoggingService.Error(e, $"Failed to clean tempID {TempID}");
                }

                Thread.Sleep(1 * 60 * 1000);
            }
        }

        /// <summary>
        /// Next(1000000) gives 0 to 999999, padded to six digits, so 42 becomes "000042".
        /// </summary>
        public static string GetRandomIdString() {
            return RandomIdGenerator.Next(1000000).ToString("000000");
        }

        public abstract void Clean(MailItem item);

        public abstract void Save(MailItem item);

        public abstract void InsertHtmlBanner(MailItem item, OutlookWindowType windowType);

		public abstract void InsertTextBanner(MailItem item, OutlookWindowType windowType);
	}
}
