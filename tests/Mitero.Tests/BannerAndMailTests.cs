using Microsoft.Office.Interop.Outlook;
using Mitero.Mail;
using Xunit;

namespace Mitero.Tests
{
    public class BannerAndMailTests
    {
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
