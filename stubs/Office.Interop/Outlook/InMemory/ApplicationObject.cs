// Host stand-in for Outlook's application, its windows (explorers, inspectors) and their events: an
// in-memory Outlook a host program drives so that the add-in runs without Outlook. The events are the
// ones Outlook raises to add-ins; the host causes them through the same calls a user's actions make
// (CreateItem, MailItem.Display/Send, Inspector.Close, Explorer.AddToSelection, ...).
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using Microsoft.Office.Interop.Word.InMemory;

namespace Microsoft.Office.Interop.Outlook.InMemory
{
    public delegate void ItemSendEventHandler(object Item, ref bool Cancel);

    /// <summary>A read-only collection as Outlook hands them out (enumerated over a copy).</summary>
    public class ObjectCollection<T> : IEnumerable
    {
        internal readonly List<T> List = new List<T>();

        public int Count => List.Count;

        public IEnumerator GetEnumerator() => List.ToArray().GetEnumerator();
    }

    public class ApplicationObject : Application
    {
        private readonly ExplorersObject explorers = new ExplorersObject();
        private readonly InspectorsObject inspectors = new InspectorsObject();
        // Open windows, the most recently activated first.
        private readonly List<object> zOrder = new List<object>();

        /// <summary>Creates Outlook with a session for <paramref name="userAddress"/> and one explorer on the Inbox.</summary>
        public ApplicationObject(string userAddress, string version = "16.0.0.0")
        {
            Version = version;
            Session = new NameSpaceObject(userAddress);
            var explorer = new ExplorerObject(this, Session.GetDefaultFolder(OlDefaultFolders.olFolderInbox));
            explorers.List.Add(explorer);
            zOrder.Add(explorer);
        }

        public event ItemSendEventHandler ItemSend;
        public event Action<Explorer> NewExplorer;
        public event Action<Explorer> ExplorerClose;
        public event Action<Explorer> ExplorerSelectionChange;
        /// <summary>An inline response (reply in the reading pane) opened; the argument is the mail item.</summary>
        public event Action<object> ExplorerInlineResponse;
        public event Action<Explorer> ExplorerInlineResponseClose;
        public event Action<Inspector> NewInspector;
        public event Action<Inspector> InspectorActivate;
        public event Action<Inspector> InspectorDeactivate;
        public event Action<Inspector> InspectorClose;

        public string Version { get; }
        public NameSpaceObject Session { get; }
        NameSpace Application.Session => Session;
        public Explorers Explorers => explorers;
        public Inspectors Inspectors => inspectors;

        public Explorer ActiveExplorer() => zOrder.OfType<Explorer>().FirstOrDefault();

        public Inspector ActiveInspector() => zOrder.OfType<Inspector>().FirstOrDefault();

        public object ActiveWindow() => zOrder.FirstOrDefault();

        public object CreateItem(OlItemType ItemType)
        {
            if (ItemType != OlItemType.olMailItem)
            {
                throw new NotSupportedException("Only mail items exist here: " + ItemType);
            }

            return new MailItemObject(this);
        }

        /// <summary>Opens a new explorer on <paramref name="folder"/> (raises NewExplorer).</summary>
        public ExplorerObject OpenExplorer(MAPIFolder folder)
        {
            var explorer = new ExplorerObject(this, folder);
            explorers.List.Add(explorer);
            NewExplorer?.Invoke(explorer);
            Activate(explorer);
            return explorer;
        }

        internal void Activate(object window)
        {
            var previous = zOrder.FirstOrDefault();
            if (previous == window)
            {
                return;
            }

            if (previous is Inspector previousInspector)
            {
                InspectorDeactivate?.Invoke(previousInspector);
            }

            zOrder.Remove(window);
            zOrder.Insert(0, window);
            if (window is Inspector inspector)
            {
                InspectorActivate?.Invoke(inspector);
            }
        }

        internal void OnNewInspector(InspectorObject inspector)
        {
            inspectors.List.Add(inspector);
            NewInspector?.Invoke(inspector);
        }

        internal void OnInspectorClose(InspectorObject inspector)
        {
            var wasActive = zOrder.FirstOrDefault() == inspector;
            if (wasActive)
            {
                InspectorDeactivate?.Invoke(inspector);
            }

            InspectorClose?.Invoke(inspector);
            inspectors.List.Remove(inspector);
            zOrder.Remove(inspector);
            if (wasActive && zOrder.FirstOrDefault() is Inspector next)
            {
                InspectorActivate?.Invoke(next);
            }
        }

        internal void OnExplorerClose(ExplorerObject explorer)
        {
            ExplorerClose?.Invoke(explorer);
            explorers.List.Remove(explorer);
            zOrder.Remove(explorer);
        }

        internal void OnSelectionChange(ExplorerObject explorer) => ExplorerSelectionChange?.Invoke(explorer);

        internal void OnInlineResponse(object item) => ExplorerInlineResponse?.Invoke(item);

        internal void OnInlineResponseClose(ExplorerObject explorer) => ExplorerInlineResponseClose?.Invoke(explorer);

        internal bool OnItemSend(MailItemObject item)
        {
            var cancel = false;
            ItemSend?.Invoke(item, ref cancel);
            return cancel;
        }
    }

    public class ExplorersObject : ObjectCollection<Explorer>, Explorers
    {
    }

    public class InspectorsObject : ObjectCollection<Inspector>, Inspectors
    {
    }

    public class SelectionObject : ObjectCollection<object>, Selection
    {
        internal SelectionObject(IEnumerable<object> items)
        {
            List.AddRange(items);
        }

        public object this[object Index] => List[Convert.ToInt32(Index) - 1];
    }

    /// <summary>The main window: a folder, the selected items in it and an optional inline response.</summary>
    public class ExplorerObject : Explorer
    {
        private readonly ApplicationObject app;
        private readonly List<object> selected = new List<object>();
        private DocumentObject inlineEditor;

        internal ExplorerObject(ApplicationObject app, MAPIFolder folder)
        {
            this.app = app;
            CurrentFolder = folder;
        }

        public MAPIFolder CurrentFolder { get; private set; }

        public Selection Selection => new SelectionObject(selected);

        public string Caption => CurrentFolder?.Name + " - Outlook";

        /// <summary>The mail item being answered in the reading pane, or null (Outlook 2013 and later).</summary>
        public object ActiveInlineResponse { get; private set; }

        /// <summary>The Word editor of the inline response, or null.</summary>
        public object ActiveInlineResponseWordEditor => ActiveInlineResponse == null ? null : inlineEditor;

        /// <summary>Shows another folder; the selection is emptied.</summary>
        public void SelectFolder(MAPIFolder folder)
        {
            CurrentFolder = folder;
            ClearSelection();
        }

        public void ClearSelection()
        {
            selected.Clear();
            app.OnSelectionChange(this);
        }

        public void AddToSelection(object item)
        {
            selected.Add(item);
            app.OnSelectionChange(this);
        }

        /// <summary>Opens <paramref name="response"/> (e.g. from MailItemObject.Reply()) in the reading pane.</summary>
        public void OpenInlineResponse(MailItem response)
        {
            ActiveInlineResponse = response;
            inlineEditor = new DocumentObject(() => response.Body);
            Activate();
            app.OnInlineResponse(response);
        }

        public void CloseInlineResponse()
        {
            ActiveInlineResponse = null;
            inlineEditor = null;
            app.OnInlineResponseClose(this);
        }

        public void Activate() => app.Activate(this);

        public void Close() => app.OnExplorerClose(this);
    }

    /// <summary>The window of one item, with a Word editor over its body.</summary>
    public class InspectorObject : Inspector
    {
        private readonly ApplicationObject app;
        private readonly MailItemObject item;
        private DocumentObject editor;

        internal InspectorObject(ApplicationObject app, MailItemObject item)
        {
            this.app = app;
            this.item = item;
        }

        public bool IsOpen { get; private set; }

        public object CurrentItem => item;

        public object WordEditor => editor ??= new DocumentObject(() => item.Body);

        public OlEditorType EditorType => OlEditorType.olEditorWord;

        public string Caption => (string.IsNullOrEmpty(item.Subject) ? "Untitled" : item.Subject) + " - Message";

        public bool IsWordMail() => true;

        /// <summary>Shows the window (NewInspector the first time) and activates it.</summary>
        public void Display(object Modal = null)
        {
            if (!IsOpen)
            {
                IsOpen = true;
                app.OnNewInspector(this);
            }

            app.Activate(this);
        }

        public void Activate() => Display();

        public void Close(OlInspectorClose SaveMode)
        {
            if (SaveMode == OlInspectorClose.olSave)
            {
                item.Save();
            }

            if (IsOpen)
            {
                IsOpen = false;
                app.OnInspectorClose(this);
            }

            item.InspectorClosed(this);
        }
    }
}
