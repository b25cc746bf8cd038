// Host stand-in for the interfaces of Microsoft.Office.Interop.Outlook (Outlook's COM object model): only
// the members the add-in calls. The in-memory classes behind them are in Outlook/InMemory.
using System.Collections;

namespace Microsoft.Office.Interop.Outlook
{
    public interface Application
    {
        string Version { get; }
        NameSpace Session { get; }
        Explorers Explorers { get; }
        Inspectors Inspectors { get; }
        Explorer ActiveExplorer();
        Inspector ActiveInspector();
        object ActiveWindow();
        object CreateItem(OlItemType ItemType);
    }

    public interface NameSpace
    {
        string CurrentProfileName { get; }
        Recipient CurrentUser { get; }
        OlExchangeConnectionMode ExchangeConnectionMode { get; }
        string ExchangeMailboxServerName { get; }
        string ExchangeMailboxServerVersion { get; }
        Store DefaultStore { get; }
        Stores Stores { get; }
        Accounts Accounts { get; }
        MAPIFolder GetDefaultFolder(OlDefaultFolders FolderType);
        object GetItemFromID(string EntryIDItem, object EntryIDStore = null);
    }

    public interface MAPIFolder
    {
        string Name { get; }
        string EntryID { get; }
        string StoreID { get; }
        Store Store { get; }
        Items Items { get; }
        string AddressBookName { get; }
        string FullFolderPath { get; }
        bool IsSharePointFolder { get; }
        /// <summary>
        /// Read-only here; in Outlook WebViewOn can also be set.
        /// </summary>
        bool WebViewOn { get; }
    }

    public interface Folder : MAPIFolder
    {
    }

    /// <summary>
    /// Items here has only GetLast and GetPrevious; Outlook's Items can also be counted,
    /// enumerated, sorted and restricted.
    /// </summary>
    public interface Items
    {
        object GetLast();
        object GetPrevious();
    }

    public interface Store
    {
        string DisplayName { get; }
        string StoreID { get; }
        OlExchangeStoreType ExchangeStoreType { get; }
        bool IsCachedExchange { get; }
        string FilePath { get; }
        bool IsOpen { get; }
    }

    public interface Stores : IEnumerable
    {
        int Count { get; }
    }

    public interface Account
    {
        string DisplayName { get; }
        string UserName { get; }
        OlAccountType AccountType { get; }
        OlAutoDiscoverConnectionMode AutoDiscoverConnectionMode { get; }
        OlExchangeConnectionMode ExchangeConnectionMode { get; }
        string ExchangeMailboxServerName { get; }
        string ExchangeMailboxServerVersion { get; }
        Store DeliveryStore { get; }
    }

    public interface Accounts : IEnumerable
    {
        int Count { get; }
    }

    public interface Explorer
    {
        MAPIFolder CurrentFolder { get; }
        Selection Selection { get; }
    }

    public interface Explorers : IEnumerable
    {
        int Count { get; }
    }

    public interface Selection : IEnumerable
    {
        int Count { get; }
        object this[object Index] { get; }
    }

    /// <summary>The attachments selected in a reading pane or inspector (a context menu's context).</summary>
    public interface AttachmentSelection : IEnumerable
    {
    }

    public interface Inspector
    {
        object CurrentItem { get; }
        object WordEditor { get; }
        OlEditorType EditorType { get; }
        bool IsWordMail();
        void Display(object Modal = null);
        void Close(OlInspectorClose SaveMode);
    }

    public interface Inspectors : IEnumerable
    {
    }

    public interface MailItem
    {
        Application Application { get; }
        object Parent { get; }
        string EntryID { get; }
        string MessageClass { get; set; }
        string Subject { get; set; }
        string To { get; set; }
        string Body { get; set; }
        string HTMLBody { get; set; }
        OlBodyFormat BodyFormat { get; set; }
        bool Sent { get; }
        Recipients Recipients { get; }
        Attachments Attachments { get; }
        UserProperties UserProperties { get; }
        PropertyAccessor PropertyAccessor { get; }
        Inspector GetInspector { get; }
        void Save();
        void Send();
        void Display(object Modal = null);
        object Move(MAPIFolder DestFldr);
    }

    public interface Recipients : IEnumerable
    {
        int Count { get; }
        Recipient this[object Index] { get; }
        Recipient Add(string Name);
        bool ResolveAll();
    }

    public interface Recipient
    {
        string Name { get; }
        string Address { get; }
        int Type { get; set; }
        bool Resolved { get; }
        AddressEntry AddressEntry { get; }
        PropertyAccessor PropertyAccessor { get; }
    }

    public interface AddressEntry
    {
        string Address { get; }
        string Type { get; }
        OlAddressEntryUserType AddressEntryUserType { get; }
        ExchangeUser GetExchangeUser();
    }

    public interface ExchangeUser
    {
        string PrimarySmtpAddress { get; }
    }

    public interface Attachments : IEnumerable
    {
        int Count { get; }
        Attachment this[object Index] { get; }
        Attachment Add(object Source, object Type = null, object Position = null, object DisplayName = null);
        void Remove(int Index);
    }

    public interface Attachment
    {
        int Index { get; }
        string FileName { get; }
        string DisplayName { get; }
        int Size { get; }
        OlAttachmentType Type { get; }
        PropertyAccessor PropertyAccessor { get; }
        void SaveAsFile(string Path);
    }

    public interface UserProperties : IEnumerable
    {
        int Count { get; }
        UserProperty Find(string Name, object Custom = null);
        UserProperty Add(string Name, OlUserPropertyType Type, object AddToFolderFields = null, object DisplayFormat = null);
    }

    public interface UserProperty
    {
        string Name { get; }
        object Value { get; set; }
        void Delete();
    }

    public interface PropertyAccessor
    {
        object GetProperty(string SchemaName);
        void SetProperty(string SchemaName, object Value);
    }
}
