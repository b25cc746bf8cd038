/*
 * Decides whether a set of local files or service items may go to content control: a set passes
 * unless some member is a Folder.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Mitero.Extensions;
using Mitero.ShareInfo;
using ShareFile.Api.Client.Extensions;
using ShareFile.Api.Client.Models;

namespace Mitero.Helpers
{
	public static class ContentControlHelper
	{
		public static bool AreLocalFilesValidForContentControl(IEnumerable<SFFileInfo> files)
		{
			if (files == null)
			{
				throw new ArgumentNullException("files");
			}

			// Each local file becomes a plain Item carrying only its name and size, so none of
			// them counts as a Folder in the check below.
			IEnumerable<Item> shareFileItems = files.Select(f => { return new Item {FileName = f.Name, FileSizeBytes = f.Size,}; });
			return AreShareFileFilesValidForContentControl(shareFileItems);
		}

		public static bool AreShareFileFilesValidForContentControl(IEnumerable<Item> items)
		{
			if (items == null)
			{
				throw new ArgumentNullException("items");
			}

			if (!items.Any())
			{
				return true;
			}

			// A single folder anywhere in the set rejects the whole set.
			return !items.Any(i => i is Folder);
		}
	}
}
