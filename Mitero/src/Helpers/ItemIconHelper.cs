using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Mitero.Extensions;
using Mitero.Wpf.Resources.Icons;
using ShareFile.Api.Client.Models;
using File = ShareFile.Api.Client.Models.File;

namespace Mitero.Helpers
{
#if false // A second copy of ItemIconId (ItemIconId.cs holds the fuller one); left out of the build.
	/// <summary>
	/// Keys for the icon map; not every member has an entry there.
	/// </summary>
	public enum ItemIconId
	{
		MyFilesAndFolders,
		Favorites,
		FileBox,
		AllShared,
		NetworkShares,
		SharePoint,
		PersonalCloud,
		Office365,
		ShareConnect,
		Documentum,
		Box,
		OneDrive,
		GoogleDrive,
		SharePoint365,
		OneDriveBusiness365,
		Recents,
		Folder,
		File,
		Note,
		Link,
		WindowsDrive,
		MacDrive,
		AdobeIllustrator,
		AdobeAir,
		Audio,
		Code,
		Dcm,
		Dwg,
		Eps,
		Excel,
		Flash,
		AdobeIndesign,
		Key,
		Mdb,
		Movie,
		Mpp,
		Numbers,
		Nwc,
		Nwd,
		Nwf,
		OneNote,
		Pages,
		Pdf,
		Picture,
		PowerPoint,
		AdobePhotoshop,
		Publisher,
		Qbb,
		Qbw,
		Rvt,
		Sketch,
		Txt,
		Unknown,
		Vsd,
		Word,
		Zip,
		Dropbox,

		Approvals,
		FormInstance,
		FormTemplate,
		RequestList,
		WorkflowInstance,
		WorkflowTemplate,
		Medical,
		MicrosoftExchange,
	}
#endif

	/// <summary>
	/// Turns items into icon image URIs, falling back to the Unknown icon.
	/// </summary>
	public class ItemIconHelper
	{
		private static readonly Dictionary<ItemIconId, Uri> IconMap = new Dictionary<ItemIconId, Uri>
		{
			{ItemIconId.MyFilesAndFolders, ImageResources.FileTypes.MyFiles},
			{ItemIconId.Favorites, ImageResources.FileTypes.Favorites},
			{ItemIconId.AllShared, ImageResources.FileTypes.AllShared},
			{ItemIconId.NetworkShares, ImageResources.FileTypes.Connector_CIFS},
			{ItemIconId.SharePoint, ImageResources.FileTypes.Connector_SP},
			{ItemIconId.PersonalCloud, ImageResources.FileTypes.Connector_PersonalCloud},
			{ItemIconId.Office365, ImageResources.FileTypes.Connector_Office365},
			{ItemIconId.ShareConnect, ImageResources.FileTypes.Connector_ShareConnect},
			{ItemIconId.Documentum, ImageResources.FileTypes.Connector_Documentum},
			{ItemIconId.Box, ImageResources.FileTypes.Connector_Box},
			{ItemIconId.Dropbox, ImageResources.FileTypes.Connector_Dropbox},
			{ItemIconId.OneDrive, ImageResources.FileTypes.Connector_OneDrive},
			{ItemIconId.GoogleDrive, ImageResources.FileTypes.Connector_GoogleDrive},
			{ItemIconId.SharePoint365, ImageResources.FileTypes.Connector_SharePoint365},
			{ItemIconId.OneDriveBusiness365, ImageResources.FileTypes.Connector_OneDrive},
			{ItemIconId.Folder, ImageResources.FileTypes.Folder},
			{ItemIconId.Note, ImageResources.FileTypes.Note},
			{ItemIconId.FileBox, ImageResources.FileTypes.FileBox},
			{ItemIconId.WindowsDrive, ImageResources.FileTypes.WindowsDrive},
			{ItemIconId.MacDrive, ImageResources.FileTypes.MacDrive},
			{ItemIconId.AdobeIllustrator, ImageResources.FileTypes.Illustrator},
			{ItemIconId.AdobeAir, ImageResources.FileTypes.Air},
			{ItemIconId.Audio, ImageResources.FileTypes.Audio},
			{ItemIconId.Code, ImageResources.FileTypes.Code},
			{ItemIconId.Dcm, ImageResources.FileTypes.Dcm},
			{ItemIconId.Dwg, ImageResources.FileTypes.Dwg},
			{ItemIconId.Eps, ImageResources.FileTypes.Eps},
			{ItemIconId.Excel, ImageResources.FileTypes.Excel},
			{ItemIconId.Flash, ImageResources.FileTypes.Flash},
			{ItemIconId.AdobeIndesign, ImageResources.FileTypes.Ind},
			{ItemIconId.Key, ImageResources.FileTypes.Key},
			{ItemIconId.Mdb, ImageResources.FileTypes.Mdb},
			{ItemIconId.Movie, ImageResources.FileTypes.Movie},
			{ItemIconId.Mpp, ImageResources.FileTypes.Mpp},
			{ItemIconId.Numbers, ImageResources.FileTypes.Numbers},
			{ItemIconId.Nwc, ImageResources.FileTypes.Nwc},
			{ItemIconId.Nwd, ImageResources.FileTypes.Nwd},
			{ItemIconId.Nwf, ImageResources.FileTypes.Nwf},
			{ItemIconId.OneNote, ImageResources.FileTypes.OneNote},
			{ItemIconId.Pages, ImageResources.FileTypes.Pages},
			{ItemIconId.Pdf, ImageResources.FileTypes.Pdf},
			{ItemIconId.Picture, ImageResources.FileTypes.Picture},
			{ItemIconId.PowerPoint, ImageResources.FileTypes.Powerpoint},
			{ItemIconId.AdobePhotoshop, ImageResources.FileTypes.Ps},
			{ItemIconId.Publisher, ImageResources.FileTypes.Publisher},
			{ItemIconId.Qbb, ImageResources.FileTypes.Qbb},
			{ItemIconId.Qbw, ImageResources.FileTypes.Qbw},
			{ItemIconId.Rvt, ImageResources.FileTypes.Rvt},
			{ItemIconId.Sketch, ImageResources.FileTypes.Sketch},
			{ItemIconId.Txt, ImageResources.FileTypes.Txt},
			{ItemIconId.Unknown, ImageResources.FileTypes.Unknown},
			{ItemIconId.Link, ImageResources.FileTypes.Link},
			{ItemIconId.Vsd, ImageResources.FileTypes.Vsd},
			{ItemIconId.Word, ImageResources.FileTypes.Word},
			{ItemIconId.Zip, ImageResources.FileTypes.Zip},

			{ItemIconId.Approvals, ImageResources.FileTypes.Approvals},
			{ItemIconId.FormInstance, ImageResources.FileTypes.FormInstance},
			{ItemIconId.FormTemplate, ImageResources.FileTypes.FormTemplate},
			{ItemIconId.Medical, ImageResources.FileTypes.Medical},
			{ItemIconId.WorkflowInstance, ImageResources.FileTypes.WorkflowInstance},
			{ItemIconId.WorkflowTemplate, ImageResources.FileTypes.WorkflowTemplate},
			{ItemIconId.RequestList, ImageResources.FileTypes.RequestList},
			{ItemIconId.MicrosoftExchange, ImageResources.FileTypes.Connector_MicrosoftExchange},
			{ItemIconId.Recents, ImageResources.FileTypes.Recents},
		};

		/// <summary>
		/// Wraps a bare path in a File so it uses the extension lookup; a folder path still gets a
		/// file icon.
		/// </summary>
		public static Uri GetImageFromFilePath(string path)
		{
			File f = new File { Name = path};
			return ItemIconHelper.GetImageUri(f);
		}
		/// <summary>
		/// Ids with no entry in IconMap, such as File, get the Unknown icon.
		/// </summary>
		public static Uri GetImageUri(ODataObject item)
		{
			if (IconMap.TryGetValue(ItemIconMap.GetIconId(item), out var result))
				return result;

			return IconMap[ItemIconId.Unknown];
		}
	}

	/// <summary>
	/// Chooses an icon id from an item's type, extension, well-known folder id or connector.
	/// </summary>
	public static class ItemIconMap
	{
		/// <summary>
		/// Ids are compared without regard to case. Connector keys start with "c-" so they can be
		/// built from a provider name.
		/// </summary>
		private static readonly Dictionary<string, ItemIconId> SpecialIds = new Dictionary<string, ItemIconId>(StringComparer.OrdinalIgnoreCase)
		{
			{"favorites", ItemIconId.Favorites},
			{"box", ItemIconId.FileBox},
			{"allshared", ItemIconId.AllShared},
			{"recents", ItemIconId.Recents},
			{"c-pcc", ItemIconId.PersonalCloud},
			{"c-o365", ItemIconId.Office365},
			{"c-cifs", ItemIconId.NetworkShares},
			{"c-sp", ItemIconId.SharePoint},
			{"c-dropbox", ItemIconId.Dropbox},
			{"c-box", ItemIconId.Box},
			{"c-googledrive", ItemIconId.GoogleDrive},
			{"c-onedrive", ItemIconId.OneDrive},
			{"c-sp365", ItemIconId.SharePoint365},
			{"c-odb365", ItemIconId.OneDriveBusiness365},
			{"c-exc", ItemIconId.MicrosoftExchange},
			{"c-shareconnect", ItemIconId.ShareConnect},
		};

		/// <summary>
		/// Removed from file names before reading the extension, because Path.GetExtension can
		/// throw on them.
		/// </summary>
		static readonly char[] InvalidCharacters = Path.GetInvalidFileNameChars();

		/// <summary>
		/// Keys are lowercase without a dot; lookups lowercase the extension first. Default
		/// comparer, so keys are case-sensitive.
		/// </summary>
		private static readonly Dictionary<string, ItemIconId> FileTypeMap = new Dictionary<string, ItemIconId>
		{
			{"ai", ItemIconId.AdobeIllustrator},
			{"acb", ItemIconId.AdobeIllustrator},
			{"aia", ItemIconId.AdobeIllustrator},
			{"aip", ItemIconId.AdobeIllustrator},
			{"ait", ItemIconId.AdobeIllustrator},
			{"art", ItemIconId.AdobeIllustrator},
			{"cef", ItemIconId.AdobeIllustrator},
			{"fmod", ItemIconId.AdobeIllustrator},
			{"irs", ItemIconId.AdobeIllustrator},
			{"psid", ItemIconId.AdobeIllustrator},
			{"pwl", ItemIconId.AdobeIllustrator},
			{"sbx", ItemIconId.AdobeIllustrator},
			{"air", ItemIconId.AdobeAir},
			{"aa", ItemIconId.Audio},
			{"aac", ItemIconId.Audio},
			{"aax", ItemIconId.Audio},
			{"aif", ItemIconId.Audio},
			{"aiff", ItemIconId.Audio},
			{"alac", ItemIconId.Audio},
			{"au", ItemIconId.Audio},
			{"flac", ItemIconId.Audio},
			{"iff", ItemIconId.Audio},
			{"m3u", ItemIconId.Audio},
			{"m4a", ItemIconId.Audio},
			{"m4p", ItemIconId.Audio},
			{"mid", ItemIconId.Audio},
			{"mogg", ItemIconId.Audio},
			{"mp2", ItemIconId.Audio},
			{"mp3", ItemIconId.Audio},
			{"mpa", ItemIconId.Audio},
			{"oga", ItemIconId.Audio},
			{"ogg", ItemIconId.Audio},
			{"ra", ItemIconId.Audio},
			{"wav", ItemIconId.Audio},
			{"wma", ItemIconId.Audio},
			{"aspx", ItemIconId.Code},
			{"bat", ItemIconId.Code},
			{"asp", ItemIconId.Code},
			{"htm", ItemIconId.Code},
			{"html", ItemIconId.Code},
			{"css", ItemIconId.Code},
			{"java", ItemIconId.Code},
			{"js", ItemIconId.Code},
			{"jsx", ItemIconId.Code},
			{"ts", ItemIconId.Code},
			{"tsx", ItemIconId.Code},
			{"c", ItemIconId.Code},
			{"class", ItemIconId.Code},
			{"cpp", ItemIconId.Code},
			{"cs", ItemIconId.Code},
			{"cxx", ItemIconId.Code},
			{"exe", ItemIconId.Code},
			{"h", ItemIconId.Code},
			{"hxx", ItemIconId.Code},
			{"py", ItemIconId.Code},
			{"xml", ItemIconId.Code},
			{"dcm", ItemIconId.Dcm},
			{"dwg", ItemIconId.Dwg},
			{"eps", ItemIconId.Eps},
			{"epsf", ItemIconId.Eps},
			{"epsi", ItemIconId.Eps},
			{"csv", ItemIconId.Excel},
			{"excel", ItemIconId.Excel},
			{"xls", ItemIconId.Excel},
			{"xla", ItemIconId.Excel},
			{"xlb", ItemIconId.Excel},
			{"xlc", ItemIconId.Excel},
			{"xld", ItemIconId.Excel},
			{"xlk", ItemIconId.Excel},
			{"xll", ItemIconId.Excel},
			{"xlm", ItemIconId.Excel},
			{"xlt", ItemIconId.Excel},
			{"xlv", ItemIconId.Excel},
			{"xlw", ItemIconId.Excel},
			{"xlsx", ItemIconId.Excel},
			{"xlsm", ItemIconId.Excel},
			{"xlsb", ItemIconId.Excel},
			{"xltm", ItemIconId.Excel},
			{"xltx", ItemIconId.Excel},
			{"xlam", ItemIconId.Excel},
			{"fla", ItemIconId.Flash},
			{"flv", ItemIconId.Flash},
			{"swf", ItemIconId.Flash},
			{"actionscript", ItemIconId.Flash},
			{"as", ItemIconId.Flash},
			{"asc", ItemIconId.Flash},
			{"aso", ItemIconId.Flash},
			{"asr", ItemIconId.Flash},
			{"f4a", ItemIconId.Flash},
			{"f4b", ItemIconId.Flash},
			{"f4p", ItemIconId.Flash},
			{"f4v", ItemIconId.Flash},
			{"fhs", ItemIconId.Flash},
			{"fl", ItemIconId.Flash},
			{"flp", ItemIconId.Flash},
			{"fls", ItemIconId.Flash},
			{"fxg", ItemIconId.Flash},
			{"jsfl", ItemIconId.Flash},
			{"lmv", ItemIconId.Flash},
			{"sbl", ItemIconId.Flash},
			{"sol", ItemIconId.Flash},
			{"spa", ItemIconId.Flash},
			{"swc", ItemIconId.Flash},
			{"swd", ItemIconId.Flash},
			{"swt", ItemIconId.Flash},
			{"swz", ItemIconId.Flash},
			{"xfl", ItemIconId.Flash},
			{"ind", ItemIconId.AdobeIndesign},
			{"indd", ItemIconId.AdobeIndesign},
			{"apin", ItemIconId.AdobeIndesign},
			{"apln", ItemIconId.AdobeIndesign},
			{"idlk", ItemIconId.AdobeIndesign},
			{"indb", ItemIconId.AdobeIndesign},
			{"indesignplugin", ItemIconId.AdobeIndesign},
			{"indl", ItemIconId.AdobeIndesign},
			{"indp", ItemIconId.AdobeIndesign},
			{"indt", ItemIconId.AdobeIndesign},
			{"inix", ItemIconId.AdobeIndesign},
			{"inlk", ItemIconId.AdobeIndesign},
			{"inms", ItemIconId.AdobeIndesign},
			{"pln", ItemIconId.AdobeIndesign},
			{"smwt", ItemIconId.AdobeIndesign},
			{"key", ItemIconId.Key},
			{"mdb", ItemIconId.Mdb},
			{"3g2", ItemIconId.Movie},
			{"3gp", ItemIconId.Movie},
			{"asf", ItemIconId.Movie},
			{"asx", ItemIconId.Movie},
			{"avi", ItemIconId.Movie},
			{"mov", ItemIconId.Movie},
			{"m4v", ItemIconId.Movie},
			{"mkv", ItemIconId.Movie},
			{"mp4", ItemIconId.Movie},
			{"mpg", ItemIconId.Movie},
			{"rm", ItemIconId.Movie},
			{"srt", ItemIconId.Movie},
			{"vob", ItemIconId.Movie},
			{"wmv", ItemIconId.Movie},
			{"mpp", ItemIconId.Mpp},
			{"numbers", ItemIconId.Numbers},
			{"one", ItemIconId.OneNote},
			{"onea", ItemIconId.OneNote},
			{"onetoc", ItemIconId.OneNote},
			{"onetoc2", ItemIconId.OneNote},
			{"onetmp", ItemIconId.OneNote},
			{"onepkg", ItemIconId.OneNote},
			{"nwc", ItemIconId.Nwc},
			{"nwd", ItemIconId.Nwd},
			{"nwf", ItemIconId.Nwf},
			{"pages", ItemIconId.Pages},
			{"pdf", ItemIconId.Pdf},
			{"dds", ItemIconId.Picture},
			{"pspimage", ItemIconId.Picture},
			{"tga", ItemIconId.Picture},
			{"thm", ItemIconId.Picture},
			{"tif", ItemIconId.Picture},
			{"tiff", ItemIconId.Picture},
			{"yuv", ItemIconId.Picture},
			{"pdn", ItemIconId.Picture},
			{"png", ItemIconId.Picture},
			{"bmp", ItemIconId.Picture},
			{"exif", ItemIconId.Picture},
			{"jpeg", ItemIconId.Picture},
			{"jpg", ItemIconId.Picture},
			{"gif", ItemIconId.Picture},
			{"raw", ItemIconId.Picture},
			{"svg", ItemIconId.Picture},
			{"pptx", ItemIconId.PowerPoint},
			{"pptm", ItemIconId.PowerPoint},
			{"ppt", ItemIconId.PowerPoint},
			{"potx", ItemIconId.PowerPoint},
			{"potm", ItemIconId.PowerPoint},
			{"pot", ItemIconId.PowerPoint},
			{"pps", ItemIconId.PowerPoint},
			{"ppsx", ItemIconId.PowerPoint},
			{"ppsm", ItemIconId.PowerPoint},
			{"ppam", ItemIconId.PowerPoint},
			{"ppa", ItemIconId.PowerPoint},
			{"sldm", ItemIconId.PowerPoint},
			{"sldx", ItemIconId.PowerPoint},
			{"abr", ItemIconId.AdobePhotoshop},
			{"csh", ItemIconId.AdobePhotoshop},
			{"ps", ItemIconId.AdobePhotoshop},
			{"psb", ItemIconId.AdobePhotoshop},
			{"psd", ItemIconId.AdobePhotoshop},
			{"u3d", ItemIconId.AdobePhotoshop},
			{"pub", ItemIconId.Publisher},
			{"qbb", ItemIconId.Qbb},
			{"qdf", ItemIconId.Qbw},
			{"qel", ItemIconId.Qbw},
			{"qph", ItemIconId.Qbw},
			{"idx", ItemIconId.Qbw},
			{"qsd", ItemIconId.Qbw},
			{"qmd", ItemIconId.Qbw},
			{"qmt", ItemIconId.Qbw},
			{"qst", ItemIconId.Qbw},
			{"qdi", ItemIconId.Qbw},
			{"qnx", ItemIconId.Qbw},
			{"qch", ItemIconId.Qbw},
			{"qix", ItemIconId.Qbw},
			{"qml", ItemIconId.Qbw},
			{"sketch", ItemIconId.Sketch},
			{"rvt", ItemIconId.Rvt},
			{"txt", ItemIconId.Txt},
			{"log", ItemIconId.Txt},
			{"text", ItemIconId.Txt},
			{"rtf", ItemIconId.Txt},
			{"url", ItemIconId.Link},
			{"vsd", ItemIconId.Vsd},
			{"doc", ItemIconId.Word},
			{"docm", ItemIconId.Word},
			{"docx", ItemIconId.Word},
			{"dot", ItemIconId.Word},
			{"dotm", ItemIconId.Word},
			{"dotx", ItemIconId.Word},
			{"zip", ItemIconId.Zip},
			{"7z", ItemIconId.Zip},
			{"rar", ItemIconId.Zip},
			{"bz2", ItemIconId.Zip},
			{"gz", ItemIconId.Zip},
			{"zipx", ItemIconId.Zip},
		};

		/// <summary>
		/// Order counts: Note, Link and FavoriteFolder are tested before the general File and
		/// Folder cases.
		/// </summary>
		public static ItemIconId GetIconId(ODataObject obj)
		{
			if (obj == null)
				return ItemIconId.Unknown;
			if (obj is Note)
				return ItemIconId.Note;
			if (obj is Link)
				return ItemIconId.Link;
			if (obj is FavoriteFolder)
				return ItemIconId.Folder;
			if (obj is File f)
			{
				try
				{
					// Example: "Report.PDF" gives "pdf" and the Pdf icon; "archive.tar.gz" gives
					// "gz", so only the last extension counts.
					string extension = Path.GetExtension(InvalidCharacters.Aggregate(f.Name, (current, c) => current.Replace(c.ToString(), string.Empty)))?.Trim('.').ToLower();
					// No extension gives an empty string, which is not a key, so it falls to
					// Unknown.
					return extension != null && FileTypeMap.TryGetValue(extension, out var result) ? result : ItemIconId.Unknown;
				}
				catch (Exception) // Fallback in case we try to get extension an invalid set of characters
				{
					return ItemIconId.Unknown;
				}
			}
			if (obj is Folder folder)
				return GetIconForFolder(folder);
			return ItemIconId.Unknown;
		}

		/// <summary>
		/// Tried in turn: well-known id, home folder, connector link, bundle type, then the plain
		/// folder icon.
		/// </summary>
		private static ItemIconId GetIconForFolder(Folder folder)
		{
			if (folder?.Id == null)
				return ItemIconId.Unknown;

			// A well-known id wins over every other folder check.
			if (SpecialIds.TryGetValue(folder.Id.ToLower(), out var result))
				return result;

			if (folder.Info?.IsMyHomeFolder == true)
				return ItemIconId.MyFilesAndFolders;
			else if (folder is SymbolicLink)
			{
				// A provider name such as "Dropbox" becomes the key "c-dropbox"; a null provider
				// gives "c-", which matches nothing.
				string key = $"c-{folder.GetProvider()?.ToLower()}";
				if (SpecialIds.TryGetValue(key, out result))
					return result;
			}
			// Bundle types not listed here fall through to the plain folder icon.
			if (folder.Bundle != null)
			{
				if (folder.Bundle.BundleType == BundleType.RequestInbox)
					return ItemIconId.RequestList;
				if (folder.Bundle.BundleType == BundleType.MedicalBundle)
					return ItemIconId.Medical;
				if (folder.Bundle.BundleType == BundleType.Approval)
					return ItemIconId.Approvals;
				if (folder.Bundle.BundleType == BundleType.WorkflowInstance)
					return ItemIconId.WorkflowInstance;
			}
			return ItemIconId.Folder;
		}
	}
}
