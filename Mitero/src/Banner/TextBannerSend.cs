using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Text;
using System.Text.RegularExpressions;
using Mitero.Extensions;
using Mitero.Helpers;
using Mitero.Mail;
using Mitero.Services;
using Mitero.ShareInfo;
using Microsoft.Office.Interop.Outlook;

namespace Mitero.Banner
{
	/// <summary>
	/// Builds, replaces and removes the send banner or text link in a mail body; the UseBanner
	/// setting decides which form every method works with.
	/// </summary>
	public static class TextBannerSend
	{
		/// <summary>
		/// Marks the end of a banner; RemoveBanner finds the banner's last line by this text, so
		/// changing it leaves older banners unremovable.
		/// </summary>
		const string Separator = "-----------------------------------------";

		// The placeholder will ultimately get replaced in ShareInfoManager.SendEmailChange()
		const string BannerPlaceholder = "{ShareFileTextBanner}";


		/// <summary>
		/// Inserts a ShareFile send banner into the mal message
		/// </summary>
		/// <param name="item">mail to insert banner into</param>
		/// <param name="info">sharefile info</param>
		public static void Insert(MailItem item, SendShareInfo info)
		{
			if(item == null) {
				throw new ArgumentNullException(nameof(item));
			}

			if(info == null) {
				throw new ArgumentNullException(nameof(info));
			}

			// A null body is treated as empty, so a new banner or link is simply prefixed.
			string mailBody = item.GetMailBody() ?? string.Empty;

			// Use Text/HTML banners.
			if((bool)Ioc.ServiceLocator.GetInstance<ISettingsProvider>().OutlookSettings.UseBanner.Value) {

				// If old banner, replace old with new
				if(mailBody.Contains(info.TempID)) {
					// TempID in the body means a banner is already there; replacing it in place
					// keeps one banner per message.
					ReplaceBanner(item, info);
					return;
				}
				InsertNewBanner(item, info);
				return;
			}

			// Just use textlink banners
			InsertTextLink(item, info);
		}


		/// <summary>
		/// Removes a text send banner from the mail message.
		/// </summary>
		/// <param name="item">mail to remove banner from</param>
		/// <param name="info">sharefile info</param>
		public static void Remove(MailItem item, SendShareInfo info)
		{
			if(item == null) {
				return;
			}
			if(info == null) {
				return;
			}

			// Remove returns without touching the body when item or info is null or TempID is
			// absent.
			string body = item.GetMailBody() ?? string.Empty;
			string newBody = body;

			// Nothing to do here
			if (!body.Contains(info.TempID)) {
				return;
			}

			if ((bool)Ioc.ServiceLocator.GetInstance<ISettingsProvider>().OutlookSettings.UseBanner.Value) {
				// Remove banner from the body text.
				newBody = RemoveBanner(body, false, info);
			} else {
				// Remove link from the body.
				newBody = RemoveTextLink(body, info);
			}

			// Set new body
			item.SetMailBody(newBody);
		}

		/// <summary>
		/// Inserts a new banner
		/// </summary>
		/// <param name="item"></param>
		/// <param name="info"></param>
		static void InsertNewBanner(MailItem item, SendShareInfo info)
		{
			try {
				string banner = CreateBanner(info);
				string body = item.GetMailBody() ?? string.Empty;
				// The banner goes in front of the existing body, never appended.
				string newBody = banner + body;
				item.SetMailBody(newBody);
			} catch (Exception ex) {
				LoggingHelper.LoggingService.Error(ex, "Error: Unable to insert send file text banner");
			}
		}

		static string CreateBanner(SendShareInfo info)
		{
			// The same culture must be resolved here and in RemoveBanner, or the first line will
			// not match and removal fails.
			CultureInfo culture = info.Options.ResolveBannerCulture();
			StringBuilder banner = new StringBuilder();
			banner.Append(string.Format(culture.GetLocalizedResource("BannerText1"), culture.GetLocalizedResource("ShareFile")));
			banner.Append(Environment.NewLine);
			banner.Append(CreateFileList(info.Files, culture));
			banner.Append(string.Format(culture.GetLocalizedResource("Download_attachment_here"), info.URL));
			banner.Append(Environment.NewLine);
			banner.Append(Separator);
			banner.Append(Environment.NewLine);

			return banner.ToString();
		}

		static string CreateFileList(IEnumerable<SFFileInfo> files, CultureInfo culture)
		{
			List<string> filenames = new List<string>();

			foreach(SFFileInfo file in files) {
				// Each entry is name plus size to one decimal place in the banner culture, for
				// example "report.pdf 1.2 MB".
				filenames.Add($"{file.Name} {file.PrettySize(1, culture)}");
			}

			// Sorting the formatted strings orders files by name, with size breaking ties between
			// equal names.
			filenames.Sort();

			StringBuilder fileList = new StringBuilder();
			foreach(string name in filenames) {
				fileList.AppendLine("- " + name);
			}

			return fileList.ToString();
		}

		/// <summary>
		/// Replaces existing banner text with new text.
		/// </summary>
		/// <param name="item"></param>
		/// <param name="info"></param>
		static void ReplaceBanner(MailItem item, SendShareInfo info)
		{
			string body = item.GetMailBody() ?? string.Empty;
			// The old banner is swapped for BannerPlaceholder so the new one lands at the same
			// position.
			string temp = RemoveBanner(body, true, info);
			string banner = CreateBanner(info);

			// If the old banner could not be found, no placeholder exists and the body is left as
			// it was.
			string newBody = temp.Replace(BannerPlaceholder, banner);
			item.SetMailBody(newBody);
		}

		/// <summary>
		/// Removes an existing banner from a given block of text
		/// </summary>
		/// <param name="body"></param>
		/// <param name="leavePlaceholder"></param>
		/// <param name="info"></param>
		/// <returns></returns>
		static string RemoveBanner(string body, bool leavePlaceholder, SendShareInfo info)
		{
			CultureInfo culture = info.Options.ResolveBannerCulture();
			string beginningLine = string.Format(culture.GetLocalizedResource("BannerText1"), culture.GetLocalizedResource("ShareFile"));
			// The search is from the first occurrence of the localized first line; an identical
			// line typed earlier in the body would be taken as the banner start.
			int startIndex = body.IndexOf(beginningLine);
			if (startIndex == -1) {
				LoggingHelper.LoggingService.Error("Error removing text send banner. Unable to find existing banner text in message body.");
				return body;
			}
			// Prefers the separator with its trailing newline so no blank line is left; falls back
			// to the separator alone when it ends the body.
			string endLine = $"{Environment.NewLine}{Separator}{Environment.NewLine}";
			if (body.IndexOf(endLine, startIndex) == -1) {
				endLine = Environment.NewLine + Separator;
			}
			if (body.IndexOf(endLine, startIndex) == -1) {
				LoggingHelper.LoggingService.Error("Error removing text send banner. Unable to find existing banner text in message body.");
				return body;
			}

			// Calculate end of remove section
			int endIndex = body.IndexOf(endLine, startIndex) + (endLine.Length);

			// Remove Old
			string temp = body;
			if (startIndex != -1 && endIndex != -1) {
				temp = body.Remove(startIndex, endIndex - startIndex);

				// Insert placeholder
				if (leavePlaceholder) {
					temp = temp.Insert(startIndex, BannerPlaceholder);
				}
			} else {
				LoggingHelper.LoggingService.Error("Error removing text send banner. Unable to find existing banner text in message body.");
			}

			return temp;
		}

		/// <summary>
		/// Inserts a link into the mail body
		/// </summary>
		/// <param name="item"></param>
		/// <param name="info"></param>
		static void InsertTextLink(MailItem item, SendShareInfo info)
		{
			// Already exists
			string body = item.GetMailBody() ?? string.Empty;

			// TempID already in the body means a link was inserted before; inserting again would
			// duplicate it.
			if (body.Contains(info.TempID)) {
				LoggingHelper.LoggingService.Info("Send text banner not inserted. Link already present in message.");
				return;
			}

			string linkToUse = info.URL;
			// A null result means the mask could not be formatted, and the body is left unchanged.
			string result = BannerUtils.CreateStringFromMask(info.GetSendMask(), linkToUse);

			if(result == null) {
				LoggingHelper.LoggingService.Error("Send text banner not inserted. Unable to format the mask string.");
				return;
			}

			item.SetMailBody(result + body);
		}

		/// <summary>
		///  Removes a textbanner from the given body text
		/// </summary>
		/// <param name="body"></param>
		/// <param name="info"></param>
		/// <returns></returns>
		static string RemoveTextLink(string body, SendShareInfo info)
		{
			string mask = info.GetSendMask();

			// Split mask on #
			string[] bits = mask.Split('#');

			// Sanity check
			if (bits.Length != 3) {
				return body;
			}

			// Assemble regex from mask
			// String.Concat() is equivalent to using a StringBuilder and string.Format("{0}{1}{2}{3}")
			string pattern = string.Concat(Regex.Escape(bits[0]), Regex.Escape(bits[1]), ".*", Regex.Escape(bits[2]));

			// Remove all instances of the mask string and return the new body text with the link removed
			return Regex.Replace(body, pattern, string.Empty);
		}



	}
}
