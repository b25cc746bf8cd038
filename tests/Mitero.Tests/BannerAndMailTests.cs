using System;
using System.IO;
using GalaSoft.MvvmLight.Ioc;
using Microsoft.Office.Interop.Outlook;
using Microsoft.Office.Interop.Outlook.InMemory;
using Mitero.Banner;
using Mitero.EncryptedEmail;
using Mitero.Mail;
using Mitero.Services;
using Mitero.ShareInfo;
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
        public void BannerIsInsertedFirstThenReplacedAndRemovedByItsId()
        {
            const string body = "<html><body><p>Hello</p></body></html>";

            var inserted = BannerUtils.InsertBannerHtml(body, "<table id='b1'><tr><td>one</td></tr></table>");
            Assert.True(inserted.IndexOf("one", StringComparison.Ordinal) < inserted.IndexOf("Hello", StringComparison.Ordinal));

            var replaced = BannerUtils.ReplaceBannerHtml(inserted, "<table id='b1'><tr><td>two</td></tr></table>", "b1");
            Assert.Contains("two", replaced);
            Assert.DoesNotContain("one", replaced);

            var removed = BannerUtils.RemoveBannerHtml(replaced, "b1");
            Assert.Equal(body, removed);
            Assert.Equal(removed, BannerUtils.ReplaceBannerHtml(removed, "<b>x</b>", "b1"));
        }

        [Fact]
        public void MaskWithoutTwoMarksGivesNoTextLink()
        {
            Assert.Equal("Get files <https://x/d> now" + Environment.NewLine, BannerUtils.CreateStringFromMask("Get #files# now", "https://x/d"));
            Assert.Null(BannerUtils.CreateStringFromMask("Get files now", "https://x/d"));
        }

        [Fact]
        public void EncryptedEmailStateIsKeptOnTheMailItemUntilRemoved()
        {
            var mail = (MailItem)new ApplicationObject("me@example.com").CreateItem(OlItemType.olMailItem);
            Assert.False(mail.GetIsEncryptedProperty());
            Assert.Null(mail.GetEncryptedShareOptions());

            mail.SetIsEncryptedProperty(true);
            mail.SetEncryptedOptionsProperty(new ShareOptions { RequireLogin = true, Expiration = new DateTime(2030, 1, 2) });
            mail.SetEncryptedReplyUrlProperty("https://x/ee-1");

            Assert.True(mail.GetIsEncryptedProperty());
            Assert.True(mail.GetEncryptedShareOptions().RequireLogin);
            Assert.Equal(new DateTime(2030, 1, 2), mail.GetEncryptedShareOptions().Expiration);
            Assert.Equal("https://x/ee-1", mail.GetEncryptedReplyUrlProperty());

            mail.RemoveEncryptedProperties();
            Assert.False(mail.GetIsEncryptedProperty());
            Assert.Null(mail.GetEncryptedShareOptions());
            Assert.Null(mail.GetEncryptedReplyUrlProperty());
        }

        [Fact]
        public void RecipientsAreSortedByTypeAndListedOnceInAll()
        {
            var recipients = new RecipientsByType();
            recipients.Add("a@example.com", (int)OlMailRecipientType.olTo);
            recipients.Add("b@example.com", (int)OlMailRecipientType.olCC);
            recipients.Add("A@example.com", (int)OlMailRecipientType.olBCC);
            recipients.Add("c@example.com", (int)OlMailRecipientType.olOriginator);
            recipients.Add(" ", (int)OlMailRecipientType.olTo);

            Assert.Equal(new[] { "a@example.com" }, recipients.ToRecipients);
            Assert.Equal(new[] { "b@example.com" }, recipients.CcRecipients);
            Assert.Equal(new[] { "A@example.com" }, recipients.BccRecipients);
            Assert.Equal(new[] { "a@example.com", "b@example.com" }, recipients.AllRecipients);
        }
    }
}
