using System;
using System.Net.Mail;

namespace Mitero.Helpers
{
	public static class EmailAddressHelper
	{
		/// <summary>
		/// A null, empty or malformed address makes MailAddress throw, which is logged and returned
		/// as false.
		/// </summary>
		public static bool IsValid(string address)
		{
			try
			{
				MailAddress mailAddress = new MailAddress(address);

				// These are internal exchange addresses.  They are invalid as far as email is concerned but will pass a regex test for email validation
				if (mailAddress.Address.Contains("/ou=Exchange Administrative Group") ||
				    mailAddress.Address.Contains("FYDIBOHF23SPDLT"))
					return false;
				return true;
			}
			catch (Exception ex)
			{
				LoggingHelper.LoggingService.Debug(ex, $"[EmailAddressHelper] The following address is invalid: {address}");
				return false;
			}
		}
	}
}
