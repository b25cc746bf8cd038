/*
 * Resolves an Outlook default folder through the session of the Application taken from
 * ServiceLocator, then either compares it to a given folder by EntryID or walks its items
 * backwards from GetLast, yielding only mail items. COM references fetched here are released in
 * finally blocks. The caller's own folder is left for the caller to release.
 */
using System.Collections.Generic;
using Mitero.Helpers;
using Microsoft.Office.Interop.Outlook;

namespace Mitero.Mail
{
	public static class FolderExtensions
	{
		public static bool IsSameFolderAs(this Folder folder, OlDefaultFolders folderEnum)
		{
			if (folder == null)
			{
				throw new System.ArgumentNullException("folder");
			}

			Microsoft.Office.Interop.Outlook.NameSpace ns = null;
			MAPIFolder defaultFolder = null;

			try
			{
				ns = ServiceLocator.Current.GetInstance<Application>().Session;
				defaultFolder = ns.GetDefaultFolder(folderEnum);
				// A default folder that is not a Folder skips the comparison, so the method
				// returns false.
				if (defaultFolder is Folder defaultPstFolder)
				{
					if(folder.EntryID == defaultPstFolder.EntryID)
					{
						return true;
					}
				}
			}
			catch (System.Exception ex)
			{
				LoggingHelper.LoggingService.Error(ex, "Unable to compare folders: " + folder.Name + " and " + folderEnum.ToString());
			}
			finally
			{
				ComObjectHelper.Release(ns, defaultFolder);
			}

			return false;
		}

		public static IEnumerable<MailItem> GetFolderContents(this OlDefaultFolders folder)
		{
			NameSpace ns = null;
			MAPIFolder mapiFolder = null;
			Items items = null;
			object item = null;

			try
			{
				ns = ServiceLocator.Current.GetInstance<Application>().Session;
				mapiFolder = ns.GetDefaultFolder(folder);
				items = mapiFolder.Items;

				item = items.GetLast();
				while (item != null)
				{
					if (item is MailItem)
					{
						yield return item as MailItem;
					}
					// Each yielded mail item is released once the consumer asks for the next one,
					// so callers must finish with it before advancing.
					ComObjectHelper.Release(item);
					item = items.GetPrevious();
				}
			}
			finally
			{
				ComObjectHelper.Release(ns, mapiFolder, items, item);
			}
		}
	}
}
