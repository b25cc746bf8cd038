// Host stand-in for Outlook's session (NameSpace) and its store: one in-memory store with the Inbox,
// Drafts, Outbox and Sent Items folders, one account, and items found again by their EntryID.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.InteropServices;

namespace Microsoft.Office.Interop.Outlook.InMemory
{
    public class NameSpaceObject : NameSpace
    {
        // MAPI_E_NOT_FOUND, the error Outlook reports for an unknown item or property.
        internal const int NotFound = unchecked((int)0x8004010F);

        private readonly Dictionary<OlDefaultFolders, FolderObject> folders = new Dictionary<OlDefaultFolders, FolderObject>();
        private readonly StoreObject store;
        private readonly StoresObject stores = new StoresObject();
        private readonly AccountsObject accounts = new AccountsObject();

        internal NameSpaceObject(string userAddress)
        {
            store = new StoreObject(userAddress);
            stores.List.Add(store);
            accounts.List.Add(new AccountObject(userAddress, store));
            CurrentUser = new RecipientObject(userAddress) { Type = (int)OlMailRecipientType.olOriginator };
            folders[OlDefaultFolders.olFolderInbox] = new FolderObject("Inbox", store);
            folders[OlDefaultFolders.olFolderDrafts] = new FolderObject("Drafts", store);
            folders[OlDefaultFolders.olFolderOutbox] = new FolderObject("Outbox", store);
            folders[OlDefaultFolders.olFolderSentMail] = new FolderObject("Sent Items", store);
        }

        /// <summary>
        /// Fixed here; Outlook returns the name of the profile it runs under.
        /// </summary>
        public string CurrentProfileName => "Outlook";
        public Recipient CurrentUser { get; }
        public OlExchangeConnectionMode ExchangeConnectionMode => OlExchangeConnectionMode.olNoExchange;
        public string ExchangeMailboxServerName => string.Empty;
        public string ExchangeMailboxServerVersion => string.Empty;
        public Store DefaultStore => store;
        public Stores Stores => stores;
        public Accounts Accounts => accounts;

        public MAPIFolder GetDefaultFolder(OlDefaultFolders FolderType) => folders[FolderType];

        public object GetItemFromID(string EntryIDItem, object EntryIDStore = null)
        {
            // EntryIDStore is ignored and only the four default folders are searched; Outlook uses
            // the store ID and finds the item in any folder of that store.
            return folders.Values.SelectMany(f => f.Mails).FirstOrDefault(m => m.EntryID == EntryIDItem)
                ?? throw new COMException("The message could not be found: " + EntryIDItem, NotFound);
        }

        internal static string NewEntryId() => "00000000" + Guid.NewGuid().ToString("N").ToUpperInvariant();
    }

    public class StoresObject : ObjectCollection<Store>, Stores
    {
    }

    public class AccountsObject : ObjectCollection<Account>, Accounts
    {
    }

    public class FolderObject : Folder
    {
        internal readonly List<MailItemObject> Mails = new List<MailItemObject>();

        internal FolderObject(string name, StoreObject store)
        {
            Name = name;
            Store = store;
            EntryID = NameSpaceObject.NewEntryId();
        }

        public string Name { get; }
        public string EntryID { get; }
        public Store Store { get; }
        public string StoreID => Store.StoreID;
        public Items Items => new ItemsObject(Mails);
        public string AddressBookName => string.Empty;
        public string FullFolderPath => @"\\" + Store.DisplayName + @"\" + Name;
        public bool IsSharePointFolder => false;
        public bool WebViewOn { get; set; }
    }

    /// <summary>The items of a folder, walked with GetLast/GetPrevious as in Outlook.</summary>
    public class ItemsObject : Items
    {
        private readonly List<MailItemObject> mails;
        private int position;

        internal ItemsObject(List<MailItemObject> mails)
        {
            this.mails = mails;
        }

        public int Count => mails.Count;

        public object GetLast()
        {
            position = mails.Count - 1;
            return At(position);
        }

        public object GetPrevious() => At(--position);

        private object At(int index) => index >= 0 && index < mails.Count ? mails[index] : null;
    }

    public class StoreObject : Store
    {
        internal StoreObject(string displayName)
        {
            DisplayName = displayName;
            StoreID = NameSpaceObject.NewEntryId();
        }

        public string DisplayName { get; }
        public string StoreID { get; }
        public OlExchangeStoreType ExchangeStoreType => OlExchangeStoreType.olNotExchange;
        public bool IsCachedExchange => false;
        /// <summary>
        /// Always empty here; for a store kept in a data file Outlook gives that file's path.
        /// </summary>
        public string FilePath => string.Empty;
        public bool IsOpen => true;
    }

    public class AccountObject : Account
    {
        internal AccountObject(string address, Store store)
        {
            DisplayName = address;
            UserName = address;
            DeliveryStore = store;
        }

        public string DisplayName { get; }
        public string UserName { get; }
        public OlAccountType AccountType => OlAccountType.olOtherAccount;
        public OlAutoDiscoverConnectionMode AutoDiscoverConnectionMode => OlAutoDiscoverConnectionMode.olAutoDiscoverConnectionUnknown;
        public OlExchangeConnectionMode ExchangeConnectionMode => OlExchangeConnectionMode.olNoExchange;
        public string ExchangeMailboxServerName => string.Empty;
        public string ExchangeMailboxServerVersion => string.Empty;
        public Store DeliveryStore { get; }
    }
}
