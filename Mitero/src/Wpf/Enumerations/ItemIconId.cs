namespace Mitero.Wpf.Enumerations
{
    /// <summary>
    /// Specifies icons used within file/folder browser.
    /// </summary>
    public enum ItemIconId
    {
        /// <summary>
        /// Values follow declaration order, so inserting a member shifts every later number,
        /// including anything stored or mapped by number.
        /// </summary>
        Folder,
        Note,
        Favorites,
        FileBox,
        MyFilesAndFolders,
        AllShared,
        NetworkShares,
        SharePoint,
        PersonalCloud,
        Office365,
        ShareConnect,
        Box,
        Dropbox,
        OneDrive,
        GoogleDrive,
        SharePoint365,
        OneDriveBusiness365,
        Documentum,
        WindowsDrive,
        MacDrive,
        AdobeIllustrator,
        AdobeAir,
        Audio,
        Code,
        Dwg,
        Eps,
        Excel,
        Flash,
        AdobeIndesign,
        Key,
        Mdb,
        Mpp,
        Movie,
        Npp,
        Numbers,
        Nwc,
        Nwd,
        Nwf,
        Pages,
        Pdf,
        Picture,
        PowerPoint,
        AdobePhotoshop,
        Publisher,
        Qbb,
        Qbw,
        Rvt,
        Txt,
        Link,
        Vsd,
        Word,
        Zip,
        /// <summary>
        /// Unknown must stay last because code may iterate the enum and treat the final member as
        /// the fallback.
        /// </summary>
        Unknown  // Keep this at the end of the list, there may be cases where we iterate the enum
    }
}
