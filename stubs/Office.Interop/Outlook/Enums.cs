// Host stand-in for the enums of Microsoft.Office.Interop.Outlook (Outlook's COM type library), with the
// public numeric values; only the members the add-in and the in-memory host use.
namespace Microsoft.Office.Interop.Outlook
{
    public enum OlDefaultFolders
    {
        olFolderOutbox = 4,
        olFolderSentMail = 5,
        olFolderInbox = 6,
        olFolderDrafts = 16
    }

    public enum OlBodyFormat
    {
        olFormatPlain = 1,
        olFormatHTML = 2,
        olFormatRichText = 3
    }

    public enum OlAttachmentType
    {
        olByValue = 1,
        olEmbeddeditem = 5,
        olOLE = 6
    }

    public enum OlMailRecipientType
    {
        olOriginator = 0,
        olTo = 1,
        olCC = 2,
        olBCC = 3
    }

    public enum OlItemType
    {
        olMailItem = 0
    }

    public enum OlUserPropertyType
    {
        olText = 1,
        olYesNo = 6,
        olInteger = 20
    }

    public enum OlInspectorClose
    {
        olSave = 0,
        olDiscard = 1
    }

    public enum OlEditorType
    {
        olEditorWord = 4
    }

    public enum OlAddressEntryUserType
    {
        olExchangeUserAddressEntry = 0,
        olExchangeDistributionListAddressEntry = 1,
        olOutlookDistributionListAddressEntry = 11,
        olSmtpAddressEntry = 30
    }

    public enum OlExchangeConnectionMode
    {
        olNoExchange = 0
    }

    public enum OlExchangeStoreType
    {
        olNotExchange = 3
    }

    public enum OlAccountType
    {
        olOtherAccount = 5
    }

    public enum OlAutoDiscoverConnectionMode
    {
        olAutoDiscoverConnectionUnknown = 0
    }
}
