// Host stand-in for Outlook's mail item and what hangs off it (recipients, attachments, user properties,
// MAPI properties): an in-memory message kept in a folder of the in-memory session. Bodies follow
// Outlook's rules: the HTML and the plain body are two views of one text, and BodyFormat picks the one
// that is kept.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Net;
using System.Runtime.InteropServices;
using System.Text.RegularExpressions;

namespace Microsoft.Office.Interop.Outlook.InMemory
{
    public delegate void ItemResponseEventHandler(object Response, ref bool Cancel);

    public class MailItemObject : MailItem
    {
        // The named properties that hold a message's internet headers.
        private const string InternetHeaders = "http://schemas.microsoft.com/mapi/string/{00020386-0000-0000-C000-000000000046}/";
        private readonly ApplicationObject app;
        private readonly RecipientsObject recipients = new RecipientsObject();
        private readonly AttachmentsObject attachments;
        private string body = string.Empty;
        private string html = TextToHtml(string.Empty);
        private OlBodyFormat format = OlBodyFormat.olFormatHTML;
        private InspectorObject inspector;
        private FolderObject folder;

        internal MailItemObject(ApplicationObject app)
        {
            this.app = app;
            attachments = new AttachmentsObject(this);
        }

        /// <summary>Raised after an attachment was added (Outlook's AttachmentAdd item event).</summary>
        public event Action<Attachment> AttachmentAdd;
        public event ItemResponseEventHandler Replying;
        public event ItemResponseEventHandler ReplyingAll;
        public event ItemResponseEventHandler Forwarding;

        public Application Application => app;
        public object Parent => folder;
        /// <summary>Null until the item is saved or moved into a folder; a move gives a new one.</summary>
        public string EntryID { get; private set; }
        public string MessageClass { get; set; } = "IPM.Note";
        public string Subject { get; set; }
        /// <summary>Sender of a received item; a reply goes to it.</summary>
        public string SenderEmailAddress { get; set; }
        /// <summary>True once sent; a host sets it on items it puts in the Inbox as received.</summary>
        public bool Sent { get; set; }
        public Recipients Recipients => recipients;
        public Attachments Attachments => attachments;
        public UserProperties UserProperties { get; } = new UserPropertiesObject();
        /// <summary>
        /// This accessor has no computed values, so only properties set through it can be read
        /// back; Outlook's mail accessor also answers properties the item itself carries, such as
        /// its subject.
        /// </summary>
        public PropertyAccessor PropertyAccessor { get; } = new PropertyAccessorObject(null);
        public Inspector GetInspector => inspector ??= new InspectorObject(app, this);

        /// <summary>The display names of the To recipients; setting it replaces them.</summary>
        public string To
        {
            get => string.Join("; ", recipients.List.Where(r => r.Type == (int)OlMailRecipientType.olTo).Select(r => r.Name));
            set
            {
                recipients.List.RemoveAll(r => r.Type == (int)OlMailRecipientType.olTo);
                foreach (var name in (value ?? string.Empty).Split(';').Where(n => n.Trim().Length > 0))
                {
                    recipients.Add(name);
                }
            }
        }

        public string Body
        {
            get => body;
            set
            {
                body = value ?? string.Empty;
                if (format != OlBodyFormat.olFormatPlain)
                {
                    html = TextToHtml(body);
                }
            }
        }

        public string HTMLBody
        {
            get => format == OlBodyFormat.olFormatPlain ? TextToHtml(body) : html;
            set
            {
                html = value ?? string.Empty;
                body = HtmlToText(html);
                if (format == OlBodyFormat.olFormatPlain)
                {
                    format = OlBodyFormat.olFormatHTML;
                }
            }
        }

        public OlBodyFormat BodyFormat
        {
            get => format;
            set
            {
                if (format == OlBodyFormat.olFormatPlain && value != OlBodyFormat.olFormatPlain)
                {
                    html = TextToHtml(body);
                }

                format = value;
            }
        }

        /// <summary>A new item is saved into Drafts; an item already in a folder stays there.</summary>
        public void Save()
        {
            if (folder == null)
            {
                MoveTo((FolderObject)app.Session.GetDefaultFolder(OlDefaultFolders.olFolderDrafts));
            }
        }

        /// <summary>
        /// Raises ItemSend; unless a handler cancels, closes the item's window and files it in Sent Items.
        /// A mail to the session's own address also arrives in its Inbox.
        /// </summary>
        public void Send()
        {
            if (app.OnItemSend(this))
            {
                return;
            }

            inspector?.Close(OlInspectorClose.olDiscard);
            Sent = true;
            // The item is filed straight into Sent Items and this object stays usable; in Outlook
            // a sent item passes through the Outbox, and the object that was sent can no longer be
            // accessed.
            MoveTo((FolderObject)app.Session.GetDefaultFolder(OlDefaultFolders.olFolderSentMail));
            var own = app.Session.CurrentUser.Address;
            if (recipients.List.Any(r => string.Equals(r.Address, own, StringComparison.OrdinalIgnoreCase)))
            {
                Deliver(own);
            }
        }

        public void Display(object Modal = null) => GetInspector.Display(Modal);

        public object Move(MAPIFolder DestFldr)
        {
            MoveTo((FolderObject)DestFldr);
            return this;
        }

        public MailItemObject Reply() => Respond("RE: ", Replying, SenderEmailAddress);

        public MailItemObject ReplyAll() => Respond("RE: ", ReplyingAll,
            new[] { SenderEmailAddress }.Concat(recipients.List.Select(r => r.Address)).ToArray());

        public MailItemObject Forward()
        {
            var response = Respond("FW: ", Forwarding);
            if (response != null)
            {
                CopyAttachmentsTo(response);
            }

            return response;
        }

        internal void OnAttachmentAdd(Attachment attachment) => AttachmentAdd?.Invoke(attachment);

        internal void InspectorClosed(InspectorObject closed)
        {
            if (inspector == closed)
            {
                inspector = null;
            }
        }

        private void MoveTo(FolderObject destination)
        {
            folder?.Mails.Remove(this);
            folder = destination;
            folder.Mails.Add(this);
            EntryID = NameSpaceObject.NewEntryId();
        }

        private void CopyAttachmentsTo(MailItemObject other)
        {
            foreach (AttachmentObject attachment in attachments)
            {
                other.attachments.List.Add(new AttachmentObject(other.attachments, attachment.FileName,
                    attachment.DisplayName, attachment.Content, attachment.Type));
            }
        }

        /// <summary>The received copy the transport files in the Inbox: content, sender and internet headers.</summary>
        private void Deliver(string sender)
        {
            var received = new MailItemObject(app)
            {
                Subject = Subject, SenderEmailAddress = sender, Sent = true, format = format, body = body, html = html
            };
            CopyAttachmentsTo(received);

            foreach (var header in ((PropertyAccessorObject)PropertyAccessor).Values.Where(p => p.Key.StartsWith(InternetHeaders, StringComparison.OrdinalIgnoreCase)))
            {
                received.PropertyAccessor.SetProperty(header.Key, header.Value);
            }

            received.MoveTo((FolderObject)app.Session.GetDefaultFolder(OlDefaultFolders.olFolderInbox));
        }

        /// <summary>A response quotes the original below a separator, as HTML when the original is HTML.</summary>
        private MailItemObject Respond(string prefix, ItemResponseEventHandler handler, params string[] to)
        {
            var response = new MailItemObject(app) { Subject = prefix + Subject };
            if (format == OlBodyFormat.olFormatPlain)
            {
                response.Body = "\r\n\r\n-----Original Message-----\r\n" + body;
            }
            else
            {
                response.HTMLBody = Regex.Replace(html, @"<body\b[^>]*>", m => m.Value + "<br><br>-----Original Message-----<br>", RegexOptions.IgnoreCase);
            }

            foreach (var address in to.Where(a => !string.IsNullOrEmpty(a)))
            {
                response.recipients.Add(address);
            }

            var cancel = false;
            handler?.Invoke(response, ref cancel);
            return cancel ? null : response;
        }

        private static string TextToHtml(string text) =>
            "<html><body>" + WebUtility.HtmlEncode(text).Replace("\r\n", "<br>").Replace("\n", "<br>") + "</body></html>";

        private static string HtmlToText(string source)
        {
            var text = Regex.Replace(source, @"<(head|style|script)\b.*?</\1\s*>", string.Empty, RegexOptions.IgnoreCase | RegexOptions.Singleline);
            text = Regex.Replace(text, @"<br\s*/?>|</(p|div|tr|li|h\d)\s*>", "\r\n", RegexOptions.IgnoreCase);
            text = Regex.Replace(text, @"<[^>]*>", string.Empty);
            return WebUtility.HtmlDecode(text).Trim();
        }
    }

    /// <summary>MAPI properties by schema name; <c>computed</c> answers the ones Outlook derives from the object.</summary>
    public class PropertyAccessorObject : PropertyAccessor
    {
        internal readonly Dictionary<string, object> Values = new Dictionary<string, object>(StringComparer.OrdinalIgnoreCase);
        private readonly Func<string, object> computed;

        internal PropertyAccessorObject(Func<string, object> computed)
        {
            this.computed = computed;
        }

        public object GetProperty(string SchemaName)
        {
            if (Values.TryGetValue(SchemaName, out var value))
            {
                return value;
            }

            return computed?.Invoke(SchemaName)
                ?? throw new COMException($"The property \"{SchemaName}\" is unknown or cannot be found.", NameSpaceObject.NotFound);
        }

        public void SetProperty(string SchemaName, object Value) => Values[SchemaName] = Value;
    }

    public class RecipientsObject : ObjectCollection<RecipientObject>, Recipients
    {
        public Recipient this[object Index] => List[Convert.ToInt32(Index) - 1];

        /// <summary>Adds a To recipient; "Name &lt;address&gt;" or an address resolves at once.</summary>
        public Recipient Add(string Name)
        {
            var recipient = new RecipientObject(Name);
            List.Add(recipient);
            return recipient;
        }

        /// <summary>
        /// Only reports whether every recipient already holds an address; Outlook's ResolveAll
        /// tries to resolve each recipient against the address books.
        /// </summary>
        public bool ResolveAll() => List.All(r => r.Resolved);
    }

    public class RecipientObject : Recipient
    {
        private const string PrSmtpAddress = "http://schemas.microsoft.com/mapi/proptag/0x39FE001F";

        internal RecipientObject(string name)
        {
            Name = name.Trim();
            var bracketed = Regex.Match(Name, "<([^>]+@[^>]+)>");
            Address = bracketed.Success ? bracketed.Groups[1].Value.Trim() : Name.Contains("@") ? Name : null;
            PropertyAccessor = new PropertyAccessorObject(tag => tag.Equals(PrSmtpAddress, StringComparison.OrdinalIgnoreCase) ? Address : null);
        }

        public string Name { get; }
        public string Address { get; }
        public int Type { get; set; } = (int)OlMailRecipientType.olTo;
        /// <summary>
        /// A recipient counts as resolved as soon as its name holds an address; in Outlook a new
        /// recipient stays unresolved until Resolve or ResolveAll succeeds.
        /// </summary>
        public bool Resolved => Address != null;
        public AddressEntry AddressEntry => Resolved ? new SmtpAddressEntry(Address) : null;
        public PropertyAccessor PropertyAccessor { get; }
    }

    public class SmtpAddressEntry : AddressEntry
    {
        internal SmtpAddressEntry(string address)
        {
            Address = address;
        }

        public string Address { get; }
        public string Type => "SMTP";
        public OlAddressEntryUserType AddressEntryUserType => OlAddressEntryUserType.olSmtpAddressEntry;
        public ExchangeUser GetExchangeUser() => null;
    }

    public class AttachmentsObject : ObjectCollection<AttachmentObject>, Attachments
    {
        private readonly MailItemObject owner;

        internal AttachmentsObject(MailItemObject owner)
        {
            this.owner = owner;
        }

        public Attachment this[object Index] => List[Convert.ToInt32(Index) - 1];

        /// <summary>Attaches a copy of the file at <paramref name="Source"/> (a path) and raises AttachmentAdd.</summary>
        public Attachment Add(object Source, object Type = null, object Position = null, object DisplayName = null)
        {
            if (!(Source is string path))
            {
                // Outlook also accepts an Outlook item as the source; this stub takes only a file
                // path.
                throw new NotSupportedException("Only files can be attached here.");
            }

            var fileName = Path.GetFileName(path);
            var attachment = new AttachmentObject(this, fileName, (DisplayName as string) ?? fileName, File.ReadAllBytes(path),
                Type == null ? OlAttachmentType.olByValue : (OlAttachmentType)Convert.ToInt32(Type, CultureInfo.InvariantCulture));
            List.Add(attachment);
            owner.OnAttachmentAdd(attachment);
            return attachment;
        }

        public void Remove(int Index) => List.RemoveAt(Index - 1);
    }

    public class AttachmentObject : Attachment
    {
        private const string PrAttachLongFilename = "http://schemas.microsoft.com/mapi/proptag/0x3707001F";
        private readonly AttachmentsObject owner;

        internal AttachmentObject(AttachmentsObject owner, string fileName, string displayName, byte[] content, OlAttachmentType type)
        {
            this.owner = owner;
            FileName = fileName;
            DisplayName = displayName;
            Content = content;
            Type = type;
            PropertyAccessor = new PropertyAccessorObject(tag => tag.Equals(PrAttachLongFilename, StringComparison.OrdinalIgnoreCase) ? FileName : null);
        }

        public byte[] Content { get; }
        public int Index => owner.List.IndexOf(this) + 1;
        public string FileName { get; }
        public string DisplayName { get; }
        public int Size => Content.Length;
        public OlAttachmentType Type { get; }
        public PropertyAccessor PropertyAccessor { get; }

        public void SaveAsFile(string Path) => File.WriteAllBytes(Path, Content);
    }

    public class UserPropertiesObject : ObjectCollection<UserPropertyObject>, UserProperties
    {
        public UserProperty Find(string Name, object Custom = null) =>
            List.FirstOrDefault(p => string.Equals(p.Name, Name, StringComparison.OrdinalIgnoreCase));

        public UserProperty Add(string Name, OlUserPropertyType Type, object AddToFolderFields = null, object DisplayFormat = null)
        {
            var property = new UserPropertyObject(this, Name, Type);
            List.Add(property);
            return property;
        }
    }

    /// <summary>A named property; values are kept as the property's type (text, yes/no, integer).</summary>
    public class UserPropertyObject : UserProperty
    {
        private readonly UserPropertiesObject owner;
        private object value;

        internal UserPropertyObject(UserPropertiesObject owner, string name, OlUserPropertyType type)
        {
            this.owner = owner;
            Name = name;
            Type = type;
            Value = null;
        }

        public string Name { get; }
        public OlUserPropertyType Type { get; }

        public object Value
        {
            get => value;
            set
            {
                var c = CultureInfo.InvariantCulture;
                switch (Type)
                {
                    case OlUserPropertyType.olYesNo: this.value = Convert.ToBoolean(value ?? false, c); break;
                    case OlUserPropertyType.olInteger: this.value = Convert.ToInt32(value ?? 0, c); break;
                    default: this.value = Convert.ToString(value ?? string.Empty, c); break;
                }
            }
        }

        public void Delete() => owner.List.Remove(this);
    }
}
