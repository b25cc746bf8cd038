/*
 * Lists the icon kinds an item can show, from containers and storage connectors to file types and
 * workflow items. Each member carries a DescriptionAttribute with readable text. No member has an
 * explicit value, so the compiler numbers them from zero in declaration order.
 */
using System.ComponentModel;

namespace Mitero.Helpers
{
    /// <summary>
    /// Folder is 0, Note 1, Favorites 2 and so on. Inserting or reordering a member changes the
    /// number of every later one, which matters to any code that stores or compares these as
    /// integers.
    /// </summary>
    public enum ItemIconId
    {
        [Description("Folder")]
        Folder,

        /// <summary>
        /// Note shares the Folder description, so text read from the attribute cannot tell these
        /// two apart.
        /// </summary>
        [Description("Folder")]
        Note,

        [Description("Favorites")]
        Favorites,

        [Description("File Box")]
        FileBox,

        [Description("My Files & Folders")]
        MyFilesAndFolders,

        [Description("All Shared")]
        AllShared,

        [Description("Network Shares")]
        NetworkShares,

        [Description("SharePoint")]
        SharePoint,

        [Description("Personal Cloud")]
        PersonalCloud,

        [Description("Office365 Files")]
        Office365,

        /// <summary>
        /// The description differs from the member name: ToString returns ShareConnect, while the
        /// attribute text has to be read through reflection.
        /// </summary>
        [Description("Plugin Connectors")]
        ShareConnect,

        [Description("Box")]
        Box,

        [Description("Dropbox")]
        Dropbox,

        [Description("OneDrive")]
        OneDrive,

        [Description("Google Drive")]
        GoogleDrive,

        /// <summary>
        /// This shares its description with SharePoint, as OneDriveBusiness365 does with OneDrive,
        /// so mapping a description back to a member is ambiguous.
        /// </summary>
        [Description("SharePoint")]
        SharePoint365,

        [Description("OneDrive")]
        OneDriveBusiness365,

        [Description("Documentum")]
        Documentum,

        [Description("Windows Drive")]
        WindowsDrive,

        [Description("Macintosh Drive")]
        MacDrive,

        [Description("Adobe Illustrator Document")]
        AdobeIllustrator,

        [Description("Adobe Air App")]
        AdobeAir,

        [Description("Audio File")]
        Audio,

        [Description("Code File")]
        Code,

        [Description("Digital Media File")]
        Dcm,

        [Description("CAD Drawing")]
        Dwg,

        [Description("Encapsulated Postscript Image")]
        Eps,

        [Description("Excel Spreadsheet")]
        Excel,

        [Description("Flash File")]
        Flash,

        [Description("Adobe InDesign Document")]
        AdobeIndesign,

        [Description("Keynote Presentation")]
        Key,

        [Description("Microsoft Access Database")]
        Mdb,

        [Description("Microsoft Project File")]
        Mpp,

        [Description("Movie File")]
        Movie,

        [Description("Notepad++ File")]
        Npp,

        [Description("Numbers Spreadsheet")]
        Numbers,

        /// <summary>
        /// Nwc, Nwd and Nwf carry the same description, as do Qbb and Qbw further down.
        /// </summary>
        [Description("Quicken Data File")]
        Nwc,

        [Description("Quicken Data File")]
        Nwd,

        [Description("Quicken Data File")]
        Nwf,

        [Description("OneNote File")]
        OneNote,

        [Description("Pages Document")]
        Pages,

        [Description("Adobe PDF Document")]
        Pdf,

        [Description("Picture File")]
        Picture,

        [Description("Microsoft PowerPoint Presentation")]
        PowerPoint,

        [Description("Adobe Photoshop Document")]
        AdobePhotoshop,

        [Description("Microsoft Publisher Document")]
        Publisher,

        [Description("Quickbooks File")]
        Qbb,

        [Description("Quickbooks File")]
        Qbw,

        [Description("Revit Model File")]
        Rvt,

        [Description("Sketch Design Document")]
        Sketch,

        [Description("Text File")]
        Txt,

        [Description("Shortcut File")]
        Link,

        [Description("Visio Document")]
        Vsd,

        [Description("Word Document")]
        Word,

        [Description("Zipped File")]
        Zip,

        [Description("Unknown File")]
        Unknown,

        [Description("Workflow Approval Process")]
        Approvals,

        [Description("Workflow Form Instance")]
        FormInstance,

        [Description("Workflow Form Template")]
        FormTemplate,

        [Description("Workflow PHI Folder")]
        Medical,

        [Description("Workflow Instance")]
        WorkflowInstance,

        [Description("Workflow Template")]
        WorkflowTemplate,

        [Description("Workflow File Request Folder")]
        RequestList,

        [Description("Microsoft Exchange Contact")]
        MicrosoftExchange,

        /// <summary>
        /// Recents is the last member and has the highest value. The trailing comma lets new
        /// members be appended without editing this line.
        /// </summary>
        [Description("Recents")]
        Recents,
    }
}
