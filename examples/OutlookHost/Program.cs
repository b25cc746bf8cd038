// The example host: does Outlook's part for the add-in and no more. It creates the in-memory Outlook,
// creates Mitero.AddinModule as Add-in Express does (by name, on Outlook's main thread), raises its
// start-up, then reads one command a line and prints the current mail and the ribbon after each.
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Threading;
using System.Windows.Threading;
using AddinExpress.MSO;
using Microsoft.Office.Interop.Outlook;
using Microsoft.Office.Interop.Outlook.InMemory;

namespace OutlookHost
{
    /// <summary>
    /// The whole host. Main sets up the main-thread context and the module. A reader thread then
    /// feeds console lines as commands, and after each command PrintState reports the mail and the
    /// ribbon. The static fields are used by Execute and PrintState, which both run on the main
    /// thread.
    /// </summary>
    internal static class Program
    {
        /// <summary>
        /// Printed at start-up and for any unknown command. Each command takes the rest of its line
        /// as one argument, so a subject or body may contain spaces.
        /// </summary>
        private const string Help = "commands: new-mail [subject] | open <entryId> | select <entryId> | reply <entryId> | attach <path> | to <address> | "
            + "body <text> | click <control> [pressed] | send | list <Inbox|Drafts|Outbox|Sent Items> | quit";

        /// <summary>
        /// Set once in Main, before the reader thread starts.
        /// </summary>
        private static ApplicationObject outlook;
        /// <summary>
        /// The add-in's module, created by reflection in Main. Its public properties are the
        /// controls that Click and PrintState look up by name.
        /// </summary>
        private static ADXAddinModule module;
        // The ribbon state printed last, by control name.
        private static readonly Dictionary<string, string> shown = new Dictionary<string, string>();

        /// <summary>
        /// WPF's dispatcher and the Windows Forms dialogs the add-in may open require the main
        /// thread to be single-threaded apartment.
        /// </summary>
        [STAThread]
        private static int Main(string[] args)
        {
            // Outlook's main thread: the module posts its messages (SendMessage) here, and every command runs here.
            var mainThread = new MainThreadContext();
            // Must come before the module is created: ADXAddinModule's constructor captures
            // SynchronizationContext.Current. Without a context, SendMessage would run its
            // handlers at once on the caller's thread instead of posting them here.
            SynchronizationContext.SetSynchronizationContext(mainThread);
            // Mono's Windows Forms would replace it with its own (never pumped here) when the first form is made.
            System.Windows.Forms.WindowsFormsSynchronizationContext.AutoInstall = false;

            // The first argument is the mailbox address. With no arguments, a fixed example
            // address is used.
            outlook = new ApplicationObject(args.Length > 0 ? args[0] : "user@example.com");
            // Passing true makes GetType throw when the type is missing, rather than returning
            // null. The module is then created through its parameterless constructor.
            var moduleType = Assembly.Load("Mitero").GetType("Mitero.AddinModule", true);
            module = (ADXAddinModule)Activator.CreateInstance(moduleType);
            // RaiseStartup sets HostApplication before raising the start-up events, so the add-in
            // can reach Outlook from its start-up handlers on.
            module.RaiseStartup(outlook);
            Console.WriteLine("Outlook started for " + outlook.Session.CurrentUser.Address + "; " + Help);

            // A background thread, so a ReadLine still blocked after the session ends does not
            // keep the process alive.
            var reader = new Thread(() =>
            {
                // A no-op command that returns true. It only triggers the first full state print
                // and prompt, and the reader waits for that before reading input.
                mainThread.RunCommand(() => true);
                string line;
                do
                {
                    // End of input counts as quit, so a piped script of commands ends the session.
                    line = Console.ReadLine() ?? "quit";
                    var command = line;
                    // RunCommand blocks until the command ran and its state was printed. Commands
                    // therefore never overlap, and the quit check below runs after quit was
                    // executed.
                    mainThread.RunCommand(() => Execute(command.Trim()));
                }
                while (line.Trim() != "quit");
            }) { IsBackground = true };
            // Run blocks this thread, draining the queue until a command returns false. Main then
            // returns 0.
            reader.Start();
            mainThread.Run();
            return 0;
        }

        /// <summary>Runs one command; false ends the session.</summary>
        private static bool Execute(string line)
        {
            // Splits at the first space. "click InspectorSend pressed" gives command "click" and
            // argument "InspectorSend pressed"; "send" gives an empty argument.
            var space = line.IndexOf(' ');
            var command = space < 0 ? line : line.Substring(0, space);
            var argument = space < 0 ? string.Empty : line.Substring(space + 1).Trim();
            // An exception from any command is printed and the session goes on. For example, an
            // unknown entry ID, or an ID whose item is not a mail, fails its cast here.
            try
            {
                switch (command)
                {
                    case "new-mail":
                        // The subject may be empty when no argument was given.
                        var mail = (MailItem)outlook.CreateItem(OlItemType.olMailItem);
                        mail.Subject = argument;
                        mail.Display();
                        break;
                    case "open":
                        ((MailItem)outlook.Session.GetItemFromID(argument)).Display();
                        break;
                    case "select":
                        Select((MailItem)outlook.Session.GetItemFromID(argument));
                        break;
                    case "reply":
                        // Outlook raises the item's events through COM, with no .NET synchronization context current.
                        var answered = (MailItemObject)outlook.Session.GetItemFromID(argument);
                        // Reply raises the item's events, which in real Outlook arrive with no
                        // context current. The finally restores the main context even if Reply
                        // throws, so later awaits on this thread still post to the main queue.
                        var mainContext = SynchronizationContext.Current;
                        SynchronizationContext.SetSynchronizationContext(null);
                        MailItemObject reply;
                        try
                        {
                            reply = answered.Reply();
                        }
                        finally
                        {
                            SynchronizationContext.SetSynchronizationContext(mainContext);
                        }

                        // Null-conditional: nothing is displayed when Reply gives no item.
                        reply?.Display();
                        break;
                    case "attach":
                        // GetFullPath resolves a relative path against the host's current
                        // directory. With no current mail, nothing is attached.
                        CurrentMail()?.Attachments.Add(Path.GetFullPath(argument));
                        break;
                    case "to":
                        CurrentMail()?.Recipients.Add(argument);
                        break;
                    case "body":
                        // The pattern match calls CurrentMail once and skips the assignment when
                        // there is no mail.
                        if (CurrentMail() is MailItem current)
                        {
                            current.Body = argument;
                        }
                        break;
                    case "click":
                        Click(argument);
                        break;
                    case "send":
                        CurrentMail()?.Send();
                        break;
                    case "list":
                        List(argument);
                        break;
                    case "quit":
                        // The module's shutdown handlers run before the loop stops. Returning
                        // false clears running, so Run exits without a final state print.
                        module.RaiseShutdown();
                        return false;
                    // An empty line changes nothing but still reprints the state, because running
                    // stays true.
                    case "":
                        break;
                    // Unknown commands only print the help text.
                    default:
                        Console.WriteLine(Help);
                        break;
                }
            }
            catch (System.Exception ex)
            {
                Console.WriteLine("error: " + ex.Message);
            }

            return true;
        }

        /// <summary>The mail of the active window: the inspector's item, else the inline response, else the first selected item.</summary>
        private static MailItem CurrentMail()
        {
            // An open inspector wins even when its item is not a mail, which then gives null
            // rather than the explorer's mail.
            if (outlook.ActiveWindow() is Inspector inspector)
            {
                return inspector.CurrentItem as MailItem;
            }

            var explorer = (ExplorerObject)outlook.ActiveExplorer();
            // With no explorer, both branches give null. Otherwise an inline response is preferred
            // over the selection, and non-mail selected items are skipped.
            return explorer?.ActiveInlineResponse as MailItem ?? explorer?.Selection.Cast<object>().OfType<MailItem>().FirstOrDefault();
        }

        private static void Select(MailItem mail)
        {
            var explorer = (ExplorerObject)outlook.ActiveExplorer();
            explorer.Activate();
            // Compares by reference. Within the current folder the selection is cleared first, so
            // the mail is added as the only selected item there.
            if (explorer.CurrentFolder != mail.Parent)
            {
                explorer.SelectFolder((MAPIFolder)mail.Parent);
            }
            else
            {
                explorer.ClearSelection();
            }

            explorer.AddToSelection(mail);
        }

        /// <summary>Clicks a control the module exposes (Office delivers no click inside a disabled or hidden group or menu).</summary>
        private static void Click(string argument)
        {
            // "SaveButton pressed" gives pressed true and name "SaveButton"; "SaveButton" alone
            // gives pressed false and the whole argument as the name.
            var pressed = argument.EndsWith(" pressed", StringComparison.Ordinal);
            var name = pressed ? argument.Substring(0, argument.Length - " pressed".Length).Trim() : argument;
            // The name must be a public property of the module. An unknown name gives null and
            // falls to the default case.
            var control = module.GetType().GetProperty(name)?.GetValue(module);
            bool clicked;
            switch (control)
            {
                case ADXRibbonControl ribbonControl:
                    // A context menu is opened on the explorer's selection.
                    var context = name == "ContextMenuSaveToSfButton" ? outlook.ActiveExplorer().Selection : null;
                    // Every group, menu and split button holding the control must be enabled and
                    // visible, and All stops at the first that is not. If any is off, PerformClick
                    // is never called. A false result from PerformClick itself also prints the
                    // disabled message.
                    clicked = Containers(ribbonControl).All(c => c.Enabled && c.Visible) && ribbonControl.PerformClick(pressed, context);
                    break;
                case ADXCommandBarButton button:
                    clicked = button.PerformClick();
                    break;
                case ADXRibbonCommand command:
                    // Returns early, so a command never prints the disabled-or-hidden message.
                    Console.WriteLine(command.PerformAction(pressed) ? "the add-in took over " + command.IdMso : "Outlook runs its own " + command.IdMso);
                    return;
                default:
                    Console.WriteLine("no such control: " + name);
                    return;
            }

            // Also reached when a command bar button's PerformClick returns false.
            if (!clicked)
            {
                Console.WriteLine(name + " is disabled or hidden");
            }
        }

        private static void List(string folderName)
        {
            // Only the four default folders can be listed. A name matches exactly or as its first
            // word, ignoring case, so "sent" finds "Sent Items". An empty argument matches none.
            // Because the sequence is lazy, GetDefaultFolder stops being called at the first
            // match.
            var folder = new[] { OlDefaultFolders.olFolderInbox, OlDefaultFolders.olFolderDrafts, OlDefaultFolders.olFolderOutbox, OlDefaultFolders.olFolderSentMail }
                .Select(f => outlook.Session.GetDefaultFolder(f))
                .FirstOrDefault(f => f.Name.Equals(folderName, StringComparison.OrdinalIgnoreCase) || f.Name.StartsWith(folderName + " ", StringComparison.OrdinalIgnoreCase));
            if (folder == null)
            {
                Console.WriteLine("no such folder: " + folderName);
                return;
            }

            var items = folder.Items;
            // Walks from the last item back to the first. The walk ends at the first item that is
            // not a MailItem.
            for (var item = items.GetLast() as MailItem; item != null; item = items.GetPrevious() as MailItem)
            {
                Console.WriteLine($"{folder.Name}: {item.EntryID} \"{item.Subject}\"");
            }

            // "(empty)" is printed only when the folder has no items at all.
            if (items.GetLast() == null)
            {
                Console.WriteLine(folder.Name + ": (empty)");
            }
        }

        /// <summary>Prints the current mail and the ribbon of the active window (controls whose state changed).</summary>
        private static void PrintState()
        {
            // Runs on the main thread from Run, once the queue has been quiet after a command.
            var mail = CurrentMail();
            if (mail == null)
            {
                Console.WriteLine("(no mail)");
            }
            else
            {
                // A mail whose parent is not a folder has no saved location and shows as "not
                // saved".
                Console.WriteLine($"subject: {mail.Subject}  [{(mail.Parent is MAPIFolder folder ? folder.Name + " " + mail.EntryID : "not saved")}]");
                Console.WriteLine("to: " + mail.To);
                // Line breaks are normalized to "\n", then each continuation line is indented six
                // spaces to sit under the text after "body: ".
                Console.WriteLine("body: " + mail.Body.Replace("\r\n", "\n").Replace("\n", "\n      "));
                foreach (Attachment attachment in mail.Attachments)
                {
                    Console.WriteLine($"attachment: {attachment.DisplayName} ({attachment.Size} bytes)");
                }

                foreach (UserProperty property in mail.UserProperties)
                {
                    Console.WriteLine($"property: {property.Name} = {property.Value}");
                }
            }

            // The active window's controls; after the first time, only those that changed.
            var window = outlook.ActiveWindow() is Inspector ? "Inspector" : "Explorer";
            // Counts the lines printed below, so an unchanged ribbon is reported with a single
            // line instead.
            var changed = 0;
            // Looks only at properties named for the active window kind, plus the context-menu
            // controls. In an inspector, "InspectorSend" and "ContextMenuSave" are checked but
            // "ExplorerSend" is not.
            foreach (var property in module.GetType().GetProperties().Where(p => p.Name.StartsWith(window) || p.Name.StartsWith("ContextMenu")))
            {
                string state;
                switch (property.GetValue(module))
                {
                    case ADXRibbonControl c:
                        // "on " and "off" are the same width, so the columns line up. An enabled,
                        // visible, unpressed "Share" gives "on  Share"; a disabled, hidden,
                        // pressed one gives "off hidden pressed Share".
                        state = $"{(c.Enabled ? "on " : "off")}{(c.Visible ? "" : " hidden")}{(c.Pressed ? " pressed" : "")} {c.Caption}";
                        break;
                    case ADXCommandBarButton b:
                        state = $"{(b.Enabled ? "on " : "off")}{(b.Visible ? "" : " hidden")} {b.Caption}";
                        break;
                    default:
                        continue;
                }

                // `shown` is keyed by property name and outlives each call. The first sighting of
                // a control always prints, so the first print lists every control.
                if (!shown.TryGetValue(property.Name, out var last) || last != state)
                {
                    shown[property.Name] = state;
                    Console.WriteLine($"  {property.Name,-45} {state}");
                    changed++;
                }
            }

            // Nothing differed from the last print for this window kind.
            if (changed == 0)
            {
                Console.WriteLine($"  ({window.ToLowerInvariant()} ribbon unchanged)");
            }
        }

        /// <summary>The groups, menus and split buttons holding <paramref name="control"/>.</summary>
        private static IEnumerable<ADXRibbonControl> Containers(ADXRibbonControl control)
        {
            // Rebuilt on every call, so it reflects the module's properties as they are now. A
            // control held by no container yields nothing, which makes All in Click true.
            var all = module.GetType().GetProperties().Select(p => p.GetValue(module)).OfType<ADXRibbonControl>().ToList();
            // Climbs from the control to its container, then to that container's container, until
            // none holds the current one.
            for (var parent = Parent(all, control); parent != null; parent = Parent(all, parent))
            {
                yield return parent;
            }
        }

        /// <summary>
        /// &amp;&amp; binds tighter than ||, so each clause pairs a type test with its Controls
        /// check. When several containers hold the control, the first in property order wins.
        /// </summary>
        private static ADXRibbonControl Parent(List<ADXRibbonControl> all, ADXRibbonControl control) =>
            all.FirstOrDefault(c => c is ADXRibbonGroup g && g.Controls.Contains(control)
                || c is ADXRibbonMenu m && m.Controls.Contains(control)
                || c is ADXRibbonSplitButton s && s.Controls.Contains(control));

        /// <summary>
        /// Outlook's main thread as a message queue: posted work (the module's messages, awaited continuations)
        /// and the host's commands run here one at a time. After a command, the state is printed once the
        /// queue has been quiet for a moment, so that the work the command started has run.
        /// </summary>
        private sealed class MainThreadContext : SynchronizationContext
        {
            /// <summary>
            /// Unbounded, and any thread may add to it. Only Run takes from it, so work runs one
            /// item at a time in the order added.
            /// </summary>
            private readonly BlockingCollection<Action> queue = new BlockingCollection<Action>();
            /// <summary>
            /// Captured in the constructor. Main creates the context, so this is Main's thread.
            /// </summary>
            private readonly Thread thread = Thread.CurrentThread;
            /// <summary>
            /// An AutoResetEvent: each Set releases one RunCommand waiting on the reader thread.
            /// </summary>
            private readonly AutoResetEvent printed = new AutoResetEvent(false);
            /// <summary>
            /// Read and written only by work running inside Run, so it needs no lock.
            /// </summary>
            private bool printPending;
            private bool running = true;

            /// <summary>
            /// Never runs inline, even from the main thread. The work waits its turn in Run's loop.
            /// </summary>
            public override void Post(SendOrPostCallback d, object state) => queue.Add(() => d(state));

            public override void Send(SendOrPostCallback d, object state)
            {
                // On the main thread the callback runs at once. Queueing it and waiting here would
                // deadlock, because only this thread drains the queue.
                if (Thread.CurrentThread == thread)
                {
                    d(state);
                    return;
                }

                // From another thread, the caller blocks until the main thread ran the callback.
                // The finally sets done even when the callback throws, so the caller is released.
                // The exception itself is printed by Run and not passed back to the caller.
                using (var done = new ManualResetEventSlim())
                {
                    queue.Add(() =>
                    {
                        try
                        {
                            d(state);
                        }
                        finally
                        {
                            done.Set();
                        }
                    });
                    done.Wait();
                }
            }

            /// <summary>From the reader thread: runs the command on the main thread and waits until its result was printed.</summary>
            public void RunCommand(Func<bool> command)
            {
                queue.Add(() =>
                {
                    // A false result ends Run's loop. A state print is scheduled only while the
                    // session continues.
                    running = command();
                    printPending = running;
                });
                // Blocks the reader until Run has printed this command's state. After quit, Run's
                // final Set releases it instead.
                printed.WaitOne();
            }

            public void Run()
            {
                while (running)
                {
                    // The work queued to the thread's WPF dispatcher (the add-in's UIContextAwaiter) runs here too.
                    var frame = new DispatcherFrame();
                    // The frame ends once the dispatcher reaches Background priority, so all
                    // higher-priority dispatcher work already queued runs before the next queue
                    // item.
                    Dispatcher.CurrentDispatcher.BeginInvoke(DispatcherPriority.Background, new Action(() => frame.Continue = false));
                    Dispatcher.PushFrame(frame);
                    // Waits up to 300 ms for work. Each posted item runs in turn, and the state
                    // prints only after a whole 300 ms wait finds the queue empty. A command that
                    // posts two messages therefore has both handled before its state appears.
                    if (queue.TryTake(out var work, 300))
                    {
                        try
                        {
                            work();
                        }
                        catch (System.Exception ex)
                        {
                            // A failing item is printed and the loop goes on; running is left as
                            // it was.
                            Console.WriteLine("error: " + ex.Message);
                        }
                    }
                    else if (printPending)
                    {
                        printPending = false;
                        // The prompt is written after the state, then the reader is released to
                        // read the next line.
                        PrintState();
                        Console.Write("> ");
                        printed.Set();
                    }
                }

                // After quit, no state is printed, so this releases the reader still waiting in
                // RunCommand.
                printed.Set();
            }
        }
    }
}
