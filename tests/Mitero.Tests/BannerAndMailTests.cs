/*
 * Runs the banner mask formatting and recipient sorting with app data pointed at a temporary
 * folder. A SimpleIoc holding only a logging service is installed as the process-wide MvvmLight
 * locator. Dispose restores app data but leaves that locator in place.
 */
using System;
using System.IO;
using GalaSoft.MvvmLight.Ioc;
using Microsoft.Office.Interop.Outlook;
using Mitero.Banner;
using Mitero.Mail;
using Mitero.Services;
using Xunit;

namespace Mitero.Tests
{
    public class BannerAndMailTests : IDisposable
    {
        private readonly string appData = Path.Combine(Path.GetTempPath(), "mitero-mail-" + Guid.NewGuid().ToString("N"));
        private readonly string savedAppData = Environment.GetEnvironmentVariable(Globals.AppDataOverrideVariable);

        public BannerAndMailTests()
        {
            Environment.SetEnvironmentVariable(Globals.AppDataOverrideVariable, appData);
            var ioc = new SimpleIoc();
            ioc.Register<ILoggingService>(() => new LoggingService("log.txt"));
            // Ioc.ServiceLocator is static, so this container stays installed for every later user
            // in the process.
            Ioc.ServiceLocator = ioc;
        }

        public void Dispose()
        {
            Environment.SetEnvironmentVariable(Globals.AppDataOverrideVariable, savedAppData);
            if (Directory.Exists(appData))
            {
                try { Directory.Delete(appData, true); } catch (IOException) { } // a background write may still hold the folder
            }
        }

        [Fact]
        public void MaskWithoutTwoMarksGivesNoTextLink()
        {
            Assert.Equal("Get files <https://x/d> now" + Environment.NewLine, BannerUtils.CreateStringFromMask("Get #files# now", "https://x/d"));
            // With no pair of marks there is no link text, and the result is null.
            Assert.Null(BannerUtils.CreateStringFromMask("Get files now", "https://x/d"));
        }

        [Fact]
        public void RecipientsAreSortedByTypeAndListedOnceInAll()
        {
            var recipients = new RecipientsByType();
            recipients.Add("a@example.com", (int)OlMailRecipientType.olTo);
            recipients.Add("b@example.com", (int)OlMailRecipientType.olCC);
            // Differs from the To address only in case, and is still kept in the BCC list.
            recipients.Add("A@example.com", (int)OlMailRecipientType.olBCC);
            recipients.Add("c@example.com", (int)OlMailRecipientType.olOriginator);
            // The originator and the blank address are expected in no list.
            recipients.Add(" ", (int)OlMailRecipientType.olTo);

            Assert.Equal(new[] { "a@example.com" }, recipients.ToRecipients);
            Assert.Equal(new[] { "b@example.com" }, recipients.CcRecipients);
            Assert.Equal(new[] { "A@example.com" }, recipients.BccRecipients);
            // The all-list holds a and b once each; the BCC address, equal to a but for case, does
            // not appear a second time.
            Assert.Equal(new[] { "a@example.com", "b@example.com" }, recipients.AllRecipients);
        }
    }
}
