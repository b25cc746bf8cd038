/*
 * Resolves an Outlook recipient to an SMTP address by trying the address entry first, then a MAPI
 * property read from the recipient, then the recipient's own Address. A value counts only if it
 * passes IsSmtpAddress, and if none passes the method throws. The address entry and Exchange user
 * taken along the way are released in the finally block, whether the method returns or throws.
 */
using Microsoft.Office.Interop.Outlook;
using Mitero.Exceptions;
using Mitero.Helpers;

namespace Mitero.Extensions
{
    public static class RecipientExtensions
    {
        private const string PrSmtpAddress = "http://schemas.microsoft.com/mapi/proptag/0x39FE001E";

        /// <summary>
        /// The recipient's SMTP address: the primary address of an Exchange user, the address of
        /// an SMTP entry, else the SMTP address property.
        /// </summary>
        /// <exception cref="RecipientMailingListException">The recipient is a distribution list; the message is its name.</exception>
        /// <exception cref="EmailMappingException">No SMTP address is known for the recipient; the message is its name.</exception>
        public static string GetSmtpAddress(this Recipient recipient)
        {
            var name = string.IsNullOrEmpty(recipient.Name) ? recipient.Address : recipient.Name;
            // Declared outside the try so the finally block can release them; either may still be
            // null there.
            AddressEntry entry = null;
            ExchangeUser exchangeUser = null;
            try
            {
                entry = recipient.AddressEntry;
                string address = null;
                if (entry != null)
                {
                    switch (entry.AddressEntryUserType)
                    {
                        case OlAddressEntryUserType.olExchangeDistributionListAddressEntry:
                        case OlAddressEntryUserType.olOutlookDistributionListAddressEntry:
                            // Lists throw before any fallback runs, so a list never resolves
                            // through the property or through Address.
                            throw new RecipientMailingListException(name);
                        case OlAddressEntryUserType.olExchangeUserAddressEntry:
                            exchangeUser = entry.GetExchangeUser();
                            // GetExchangeUser can return null, which leaves address null and sends
                            // control to the fallbacks.
                            address = exchangeUser?.PrimarySmtpAddress;
                            break;
                        case OlAddressEntryUserType.olSmtpAddressEntry:
                            address = entry.Address;
                            break;
                    }
                }

                // Entry types not handled above leave address null and land here, as do rejected
                // values.
                if (!IsSmtpAddress(address))
                {
                    address = ReadSmtpProperty(recipient);
                }

                if (!IsSmtpAddress(address) && IsSmtpAddress(recipient.Address))
                {
                    address = recipient.Address;
                }

                if (!IsSmtpAddress(address))
                {
                    throw new EmailMappingException(name);
                }

                return address;
            }
            finally
            {
                // Release runs on every exit, including the two throws above.
                ComObjectHelper.Release(exchangeUser, entry);
            }
        }

        private static string ReadSmtpProperty(Recipient recipient)
        {
            try
            {
                return recipient.PropertyAccessor?.GetProperty(PrSmtpAddress) as string;
            }
            catch (System.Exception)
            {
                // Any failure in the property read is treated as no value, so the Address fallback
                // still gets its turn.
                return null;
            }
        }

        private static bool IsSmtpAddress(string address) =>
            !string.IsNullOrWhiteSpace(address) && address.IndexOf('@') > 0;
    }
}
