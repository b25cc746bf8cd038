/*
 * Reads and writes MAPI properties on Outlook mail items, attachments and recipients through their
 * PropertyAccessor. Each public extension validates its arguments, takes the object's accessor,
 * and hands it with a context label to a private helper. It then releases the accessor in a
 * finally block, whatever the outcome. Reads turn any failure into null. Writes log failures and
 * return normally, so neither path raises a COM error to the caller.
 */
using System;
using Microsoft.Office.Interop.Outlook;
using Mitero.Helpers;

namespace Mitero.Mail
{
	public static class MapiProperties
	{
		#region Get Property Extensions

		/// <summary>
		/// Example tags:
		///  MailItem.GetMapiProperty("http://schemas.microsoft.com/mapi/id/{FC050004-D7D9-1069-9F8E-00DD0101372D}/0000001E");
		///  MailItem.GetMapiProperty("urn:schemas:httpmail:textdescription");
		/// </summary>
		public static object GetMapiProperty(this MailItem item, string tag)
		{
			if(item == null)
			{
				throw new ArgumentNullException("item");
			}

			if (string.IsNullOrEmpty(tag))
			{
				throw new ArgumentException("String null or empty", "tag");
			}

			// The accessor is taken before the try, so the finally runs only once there is
			// something to release. Every public method in this class follows the same order.
			PropertyAccessor accessor = item.PropertyAccessor;
			try
			{
				// A null result may mean the property is absent or the read threw, and callers
				// cannot tell the two apart.
				return GetProperty(accessor, tag, "MailItem");
			}
			finally
			{
				ComObjectHelper.Release(accessor);
			}
		}

		/// <summary>
		/// Example tags:
		///  Attachement.GetMapiProperty("http://schemas.microsoft.com/mapi/id/{FC050004-D7D9-1069-9F8E-00DD0101372D}/0000001E");
		///  Attachement.GetMapiProperty("urn:schemas:httpmail:textdescription");
		/// </summary>
		public static object GetMapiProperty(this Attachment attachment, string tag)
		{

			if (attachment == null)
			{
				throw new ArgumentNullException("attachment");
			}

			if (string.IsNullOrEmpty(tag))
			{
				throw new ArgumentException("String null or empty", "tag");
			}

			PropertyAccessor accessor = attachment.PropertyAccessor;
			try
			{
				// Same order as the mail item read: validate, take the accessor, delegate the
				// read, release.
				return GetProperty(accessor, tag, "Attachment");
			}
			finally
			{
				ComObjectHelper.Release(accessor);
			}
		}

		/// <summary>
		/// PR_TRANSMITABLE_DISPLAY_NAME = 'http://schemas.microsoft.com/mapi/proptag/0x0039001E'
		/// PR_ENTRYID                   = 'http://schemas.microsoft.com/mapi/proptag/0x0FFF0102'
		/// PR_DISPLAY_NAME              = 'http://schemas.microsoft.com/mapi/proptag/0x3001001E'
		/// PR_EMAIL_ADDRESS             = 'http://schemas.microsoft.com/mapi/proptag/0x3003001E'
		/// PR_ADDRTYPE                  = 'http://schemas.microsoft.com/mapi/proptag/0x3002001E'
		/// </summary>
		public static object GetMapiProperty(this Recipient recipient, string tag)
		{

			if (recipient == null)
			{
				throw new ArgumentNullException("recipient");
			}

			if (string.IsNullOrEmpty(tag))
			{
				throw new ArgumentException("String null or empty", "tag");
			}

			PropertyAccessor accessor = recipient.PropertyAccessor;
			try
			{
				return GetProperty(accessor, tag, "Recipient");
			}
			finally
			{
				ComObjectHelper.Release(accessor);
			}
		}
		#endregion

		#region Set Property Extensions

		/// <summary>
		/// Example tags:
		///  MailItem.SetMapiProperty("http://schemas.microsoft.com/mapi/id/{FC050004-D7D9-1069-9F8E-00DD0101372D}/0000001E", "Example");
		///  MailItem.SetMapiProperty("urn:schemas:httpmail:textdescription", "Example");
		/// </summary>
		public static void SetMapiProperty(this MailItem item, string tag, string value)
		{

			if (item == null)
			{
				throw new ArgumentNullException("item");
			}

			if (string.IsNullOrEmpty(tag))
			{
				throw new ArgumentException("String null or empty", "tag");
			}

			PropertyAccessor accessor = item.PropertyAccessor;
			try
			{
				// A null value is not checked here and goes straight to the accessor. Any
				// rejection is logged rather than thrown.
				SetProperty(accessor, tag, value, "MailItem");
			}
			finally
			{
				ComObjectHelper.Release(accessor);
			}
		}

		/// <summary>
		/// Example tags:
		///  Attachement.SetMapiProperty("http://schemas.microsoft.com/mapi/id/{FC050004-D7D9-1069-9F8E-00DD0101372D}/0000001E", "Example");
		///  Attachement.SetMapiProperty("urn:schemas:httpmail:textdescription", "Example");
		/// </summary>
		public static void SetMapiProperty(this Attachment attachment, string tag, string value)
		{

			if (attachment == null)
			{
				throw new ArgumentNullException("attachment");
			}

			if (string.IsNullOrEmpty(tag))
			{
				throw new ArgumentException("String null or empty", "tag");
			}

			PropertyAccessor accessor = attachment.PropertyAccessor;
			try
			{
				SetProperty(accessor, tag, value, "Attachment");
			}
			finally
			{
				ComObjectHelper.Release(accessor);
			}
		}

		/// <summary>
		/// Example tags:
		///  Attachement.SetMapiProperty("http://schemas.microsoft.com/mapi/id/{FC050004-D7D9-1069-9F8E-00DD0101372D}/0000001E", true);
		///  Attachement.SetMapiProperty("urn:schemas:httpmail:textdescription", true);
		/// </summary>
		public static void SetMapiProperty(this Attachment attachment, string tag, bool value)
		{

			if (attachment == null)
			{
				throw new ArgumentNullException("attachment");
			}

			if (string.IsNullOrEmpty(tag))
			{
				throw new ArgumentException("String null or empty", "tag");
			}

			PropertyAccessor accessor = attachment.PropertyAccessor;
			try
			{
				// This overload resolves to the bool SetProperty, so the value reaches the
				// accessor as a boolean rather than a string.
				SetProperty(accessor, tag, value, "Attachment");
			}
			finally
			{
				ComObjectHelper.Release(accessor);
			}
		}

		#endregion

		/// <summary>
		/// Returns the raw value from the accessor, or null when the accessor is null or the read
		/// throws for any reason. The exception is discarded without logging.
		/// </summary>
		private static object GetProperty(PropertyAccessor propertyAccessor, string tag, string logText = "")
		{
			if (propertyAccessor == null)
			{
				return null;
			}

			try
			{
				return propertyAccessor.GetProperty(tag);
			}
			catch
			{
				return null;
			}
		}

		/// <summary>
		/// Writes a string property. A null accessor throws, while failures from the accessor
		/// itself are logged with the label and tag and swallowed. The caller gets no signal that
		/// the write did not happen.
		/// </summary>
		private static void SetProperty(PropertyAccessor propertyAccessor, string tag, string value, string logText = "")
		{
			if (propertyAccessor == null)
			{
				throw new ArgumentNullException("propertyAccessor");
			}

			try
			{
				propertyAccessor.SetProperty(tag, value);
			}
			catch (System.Exception ex)
			{
				LoggingHelper.LoggingService.Error(ex, "Error setting MAPI property on " + logText + " '" + tag + "'");
			}
		}

		/// <summary>
		/// Same contract as the string overload, but the value is written as a boolean. Keeping it
		/// separate means the value keeps its type when passed to the accessor.
		/// </summary>
		private static void SetProperty(PropertyAccessor propertyAccessor, string tag, bool value, string logText = "")
		{
			if (propertyAccessor == null)
			{
				throw new ArgumentNullException("propertyAccessor");
			}

			try
			{
				propertyAccessor.SetProperty(tag, value);
			}
			catch (System.Exception ex)
			{
				LoggingHelper.LoggingService.Error(ex, "Error setting MAPI property on " + logText + " '" + tag + "'");
			}
		}
	}
}
