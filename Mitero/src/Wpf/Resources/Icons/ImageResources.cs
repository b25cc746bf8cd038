/*
 * Holds icon locations for files, folders, ShareFile locations, connectors and workflow items as
 * static Uri fields. Each is built once, when FileTypes is first touched, by appending a PNG file
 * name to one shared pack-URI prefix. Callers pick the field that matches an item's kind and hand
 * the Uri to an image source; nothing here loads or checks the image.
 */
using System;

namespace Mitero.Wpf.Resources.Icons
{
    /// <summary>
    /// Pack URIs of file-type icons compiled into the Mitero assembly; each file must be built as a
    /// Resource at the matching path, or loading the image fails.
    /// </summary>
    public static class ImageResources
    {
        /// <summary>
        /// All fields sit in this nested class and are reached as ImageResources.FileTypes.Name.
        /// </summary>
        public static class FileTypes
        {
            #region URIs

            private const string UriPrefix = "pack://application:,,,/Mitero;component/Wpf/Assets/FileTypes_24/";

            /// <summary>
            /// Static readonly fields initialize in declaration order. A malformed string would
            /// make the type initializer throw, leaving every field in FileTypes unusable.
            /// </summary>
            public static readonly Uri Air = new Uri($"{UriPrefix}air.png");
            public static readonly Uri Audio = new Uri($"{UriPrefix}audio.png");
            public static readonly Uri Code = new Uri($"{UriPrefix}code.png");
            public static readonly Uri Dcm = new Uri($"{UriPrefix}dcm.png");
            public static readonly Uri Dwg = new Uri($"{UriPrefix}dwg.png");
            public static readonly Uri Eps = new Uri($"{UriPrefix}eps.png");
            public static readonly Uri Excel = new Uri($"{UriPrefix}excel.png");
            /// <summary>
            /// File and Unknown both point to unknown.png, so the two names show the same image;
            /// the Uri objects are distinct but compare equal.
            /// </summary>
            public static readonly Uri File = new Uri($"{UriPrefix}unknown.png");
            public static readonly Uri FileBox = new Uri($"{UriPrefix}filebox.png");
            public static readonly Uri Flash = new Uri($"{UriPrefix}flash.png");
            public static readonly Uri Folder = new Uri($"{UriPrefix}folder.png");
            public static readonly Uri Illustrator = new Uri($"{UriPrefix}illustrator.png");
            /// <summary>
            /// Field names don't always match file names: Ind loads indesign.png, Key keynote.png,
            /// Ps photoshop.png, Txt text.png, Picture images.png, Movie videos.png, and Link
            /// url.png.
            /// </summary>
            public static readonly Uri Ind = new Uri($"{UriPrefix}indesign.png");
            public static readonly Uri Key = new Uri($"{UriPrefix}keynote.png");
            public static readonly Uri Mdb = new Uri($"{UriPrefix}mdb.png");
            public static readonly Uri Mpp = new Uri($"{UriPrefix}mpp.png");
            public static readonly Uri Note = new Uri($"{UriPrefix}note.png");
            public static readonly Uri Numbers = new Uri($"{UriPrefix}numbers.png");
            public static readonly Uri Nwc = new Uri($"{UriPrefix}nwc.png");
            public static readonly Uri Nwd = new Uri($"{UriPrefix}nwd.png");
            public static readonly Uri Nwf = new Uri($"{UriPrefix}nwf.png");
            /// <summary>
            /// OneNote maps to one.png and Publisher to pub.png.
            /// </summary>
            public static readonly Uri OneNote = new Uri($"{UriPrefix}one.png");
            public static readonly Uri Pages = new Uri($"{UriPrefix}pages.png");
            public static readonly Uri Pdf = new Uri($"{UriPrefix}pdf.png");
            public static readonly Uri Picture = new Uri($"{UriPrefix}images.png");
            public static readonly Uri Powerpoint = new Uri($"{UriPrefix}powerpoint.png");
            public static readonly Uri Ps = new Uri($"{UriPrefix}photoshop.png");
            public static readonly Uri Publisher = new Uri($"{UriPrefix}pub.png");
            public static readonly Uri Qbb = new Uri($"{UriPrefix}qbb.png");
            public static readonly Uri Qbw = new Uri($"{UriPrefix}qbw.png");
            public static readonly Uri Rvt = new Uri($"{UriPrefix}rvt.png");
            public static readonly Uri Sketch = new Uri($"{UriPrefix}sketch.png");
            public static readonly Uri Txt = new Uri($"{UriPrefix}text.png");
            public static readonly Uri Unknown = new Uri($"{UriPrefix}unknown.png");
            public static readonly Uri Link = new Uri($"{UriPrefix}url.png");
            public static readonly Uri Movie = new Uri($"{UriPrefix}videos.png");
            public static readonly Uri Vsd = new Uri($"{UriPrefix}vsd.png");
            public static readonly Uri Word = new Uri($"{UriPrefix}word.png");
            public static readonly Uri Zip = new Uri($"{UriPrefix}zip.png");
            /// <summary>
            /// From here the entries cover ShareFile locations and drives rather than file types.
            /// </summary>
            public static readonly Uri MyFiles = new Uri($"{UriPrefix}myfiles.png");
            public static readonly Uri Favorites = new Uri($"{UriPrefix}favorites.png");
            public static readonly Uri AllShared = new Uri($"{UriPrefix}allshared.png");
            public static readonly Uri Recents = new Uri($"{UriPrefix}recents.png");
            public static readonly Uri WindowsDrive = new Uri($"{UriPrefix}i_windows.png");
            public static readonly Uri MacDrive = new Uri($"{UriPrefix}i_mac.png");
            /// <summary>
            /// Most drive and connector icons carry an i_ prefix, but the CIFS and SP connectors
            /// use networkshares.png and sharepoint.png without one. SharePoint365 has its own
            /// i_sharepoint365.png.
            /// </summary>
            public static readonly Uri Connector_CIFS = new Uri($"{UriPrefix}networkshares.png");
            public static readonly Uri Connector_SP = new Uri($"{UriPrefix}sharepoint.png");
            public static readonly Uri Connector_Box = new Uri($"{UriPrefix}i_box.png");
            public static readonly Uri Connector_Documentum = new Uri($"{UriPrefix}i_documentum.png");
            public static readonly Uri Connector_Dropbox = new Uri($"{UriPrefix}i_dropbox.png");
            public static readonly Uri Connector_GoogleDrive = new Uri($"{UriPrefix}i_googledrive.png");
            public static readonly Uri Connector_Office365 = new Uri($"{UriPrefix}i_office365.png");
            public static readonly Uri Connector_OneDrive = new Uri($"{UriPrefix}i_onedrive.png");
            public static readonly Uri Connector_PersonalCloud = new Uri($"{UriPrefix}i_personalcloud.png");
            public static readonly Uri Connector_ShareConnect = new Uri($"{UriPrefix}i_shareconnect.png");
            public static readonly Uri Connector_SharePoint365 = new Uri($"{UriPrefix}i_sharepoint365.png");
            public static readonly Uri Connector_MicrosoftExchange = new Uri($"{UriPrefix}i_exchange.png");
            public static readonly Uri Approvals = new Uri($"{UriPrefix}approvals.png");
            /// <summary>
            /// Form and workflow icons come in instance and template pairs with hyphenated file
            /// names.
            /// </summary>
            public static readonly Uri FormInstance = new Uri($"{UriPrefix}form-instance.png");
            public static readonly Uri FormTemplate = new Uri($"{UriPrefix}form-template.png");
            /// <summary>
            /// MedImage.png is the only mixed-case file name in the set.
            /// </summary>
            public static readonly Uri Medical = new Uri($"{UriPrefix}MedImage.png");
            public static readonly Uri WorkflowInstance = new Uri($"{UriPrefix}workflow-instance.png");
            public static readonly Uri WorkflowTemplate = new Uri($"{UriPrefix}workflow-template.png");
            
            public static readonly Uri RequestList = new Uri($"{UriPrefix}request-list.png");
            
            /// <summary>
            /// Email and the three g-prefixed icons close the list; a new entry needs a matching
            /// PNG in the same folder to resolve.
            /// </summary>
            public static readonly Uri Email = new Uri($"{UriPrefix}email.png");
            public static readonly Uri GDoc = new Uri($"{UriPrefix}gdoc.png");
            public static readonly Uri GSheet = new Uri($"{UriPrefix}gsheet.png");
            public static readonly Uri GSlide = new Uri($"{UriPrefix}gslide.png");

            #endregion
        }
    }
}
