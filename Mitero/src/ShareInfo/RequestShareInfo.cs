/*
 * Stores a request-type share on an Outlook mail item as a user property named by a fixed prefix
 * plus the share's temporary ID, so one message can carry several of them. A new instance starts
 * as a draft owned by the current ShareFile user. Save and Clean write and remove the property
 * under that per-instance name. The static Load finds each property with the prefix and rebuilds
 * it through the base class's generic loader.
 */
using Mitero.Banner;
using Mitero.Extensions;
using Mitero.Helpers;
using Mitero.Services;
using Microsoft.Office.Interop.Outlook;
using Newtonsoft.Json;
using ShareFile.Api.Client.Models;
using System;
using System.Collections.Generic;
using Exception = System.Exception;

namespace Mitero.ShareInfo
{
	public class RequestShareInfo : ShareInfoBase
	{
		private const string UserPropertyNamePrefix = "ShareFileRequestShareInfo-";
		/// <summary>
		/// Built from TempID on every read, so TempID must already be set before Save or Clean is
		/// called.
		/// </summary>
		private string UserPropertyName => UserPropertyNamePrefix + TempID;

		[JsonIgnore]
		public override string Description => "Request";

		[JsonConstructor]
		public RequestShareInfo()
		{
		}

		public RequestShareInfo(ShareOptions options)
		{
			TempID = GenerateTempID();
			// At creation the URL simply holds the temporary ID.
			URL = TempID;
			Options = options;
			SendingUser = ServiceLocator.Current.GetInstance<ISettingsProvider>().ShareFileSettings.User.Id;
			Status = ShareStatus.Draft;
			LoggingHelper.LoggingService.Info($"Created Request Share Info {TempID}");
		}

		public static List<RequestShareInfo> Load(MailItem item)
		{
			if (item == null) throw new ArgumentNullException(nameof(item));

			List<RequestShareInfo> ret = new List<RequestShareInfo>();
			UserProperties userProperties = null;

			try
			{
				userProperties = item.UserProperties;
				// An item with no user properties gives an empty list, not null.
				if (userProperties == null || userProperties.Count < 1) return ret;

				foreach (UserProperty prop in userProperties)
				{
					if (prop.Name.StartsWith(UserPropertyNamePrefix))
					{
						var shareInfo = Load<RequestShareInfo>(item, prop.Name);
						if (shareInfo != null)
							ret.Add(shareInfo);
					}
					ComObjectHelper.Release(prop);
				}
			}
			catch (Exception ex)
			{
				LoggingHelper.LoggingService.Error(ex, "Error retrieving RequestShareInfo from MailItem");
			}
			finally
			{
				ComObjectHelper.Release(userProperties);
			}

			return ret;
		}

		public override void Save(MailItem item)
		{
			Save(item, UserPropertyName);
		}

		public override void Clean(MailItem item)
		{
			LoggingHelper.LoggingService.Info($"Cleaning tempID {TempID}");
			Remove(item, UserPropertyName);
		}

		public override void InsertHtmlBanner(MailItem item, OutlookWindowType windowType)
		{
			HtmlBannerRequest.Insert(item, this, windowType);
		}

		public override void InsertTextBanner(MailItem item, OutlookWindowType windowType)
		{
			TextBannerRequest.Insert(item, this);
		}

		public string GetRequestMask()
		{
			return Options.BannerCulture == null
				? ServiceLocator.Current.GetInstance<ISettingsProvider>().OutlookSettings.RequestMask.Value
				: Options.BannerCulture.GetLocalizedResource("DefaultRequestText");
		}
	}
}
