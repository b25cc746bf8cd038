/*
 * Runs the add-in's services end to end against the in-memory Outlook. The constructor points app
 * data and the cloud root at a fresh temporary folder and builds the add-in module. It registers
 * the in-memory Outlook, an always-up connection and a window manager that answers dialogs, then
 * signs in with a token from the OAuth service. Each test drives one job through the registered
 * services and checks the resulting mail body, file or cloud record. Dispose shuts the services
 * down and removes the folder.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Runtime.Serialization;
using System.Threading;
using System.Threading.Tasks;
using System.Windows.Forms;
using System.Windows.Threading;
using GalaSoft.MvvmLight.Ioc;
using Microsoft.Office.Interop.Outlook;
using Microsoft.Office.Interop.Outlook.InMemory;
using Mitero.Auth;
using Mitero.Auth.Credentials;
using Mitero.Banner;
using Mitero.Helpers;
using Mitero.EncryptedEmail;
using Mitero.Mail;
using Mitero.Models;
using Mitero.Services;
using Mitero.Services.Connection;
using Mitero.Services.BannerService;
using Mitero.ShareInfo;
using Mitero.Wpf.Dialogs;
using Mitero.Wpf.Dialogs.ItemBrowser;
using Mitero.Wpf.Models;
using Mitero.Wpf.ViewModels.EncryptedEmail;
using Mitero.Wpf.ViewModels.ItemBrowser;
using ShareFile.Api.Client;
using ShareFile.Api.Client.Models;
using ShareFile.Api.Client.Requests;
using ShareFile.Api.Client.Requests.Providers;
using ShareFile.Api.Client.Security.Authentication.OAuth2;
using Xunit;
using File = System.IO.File;

namespace Mitero.Tests
{
    /// <summary>
    /// Banners, save-to-cloud and request shares in the in-memory Outlook, signed in to the cloud
    /// stand-in kept in a temporary folder.
    /// </summary>
    [Collection("Add-in")]
    public class JobsTests : IDisposable
    {
        /// <summary>
        /// A new GUID for each instance gives every test its own folder, so files left by one test
        /// are never seen by another.
        /// </summary>
        private readonly string root = Path.Combine(Path.GetTempPath(), "mitero-jobs-" + Guid.NewGuid().ToString("N"));
        private readonly string cloud;
        private readonly ApplicationObject outlook = new ApplicationObject("user@example.com");
        private readonly PickingWindowManager windowManager = new PickingWindowManager();
        private readonly SimpleIoc ioc = new SimpleIoc();

        /// <summary>
        /// Joined as the add-in's start joins them, with the in-memory Outlook, a connection that is
        /// up (the status check asks an address on the internet) and the item browser's pick made
        /// by the test (its view is WPF, which Mono lacks).
        /// </summary>
        public JobsTests()
        {
            cloud = Path.Combine(root, "cloud");
            // The "Saved" folder is created before sign-in so the save test can find it among the
            // top folder's children.
            Directory.CreateDirectory(Path.Combine(cloud, "Saved"));
            // Both variables are set before any service is built, so settings and cloud files go
            // under root.
            Environment.SetEnvironmentVariable(Globals.AppDataOverrideVariable, Path.Combine(root, "appdata"));
            Environment.SetEnvironmentVariable(CloudStore.RootVariable, cloud);
            // The module Outlook loads carries the ribbon and runs the delayed actions; with no
            // main-thread queue its messages are handled at once.
            SynchronizationContext.SetSynchronizationContext(null);
            new AddinModule();

            Ioc.ServiceLocator = ioc;
            Ioc.Messenger = new GalaSoft.MvvmLight.Messaging.Messenger();
            Ioc.ViewModelLocator = new ViewModelLocator();
            // These three are registered before ServiceRegister adds the add-in's own services.
            ioc.Register<Microsoft.Office.Interop.Outlook.Application>(() => outlook);
            ioc.Register<IConnectionService, Connected>();
            ioc.Register<IWindowManager>(() => windowManager);
            new ServiceRegister().RegisterServices(ioc, new ViewModelProvider());

            // The code "tests" is exchanged for a token through the registered OAuth service. The
            // token is stored in the auth settings, where the login step below reads it.
            var token = ioc.GetInstance<IOAuthServiceFactory>().GetInstance()
                .ExchangeAuthorizationCodeAsync(new OAuthAuthorizationCode { Code = "tests" }).GetAwaiter().GetResult();
            ioc.GetInstance<ISettingsProvider>().AuthSettings.Token = token;
            // Every test relies on a signed-in session; a failed login stops the constructor and
            // so fails the test.
            Assert.True(ioc.GetInstance<ILoginService>().LogIn().Result);
        }

        public void Dispose()
        {
            // Shutdown runs before the folder is removed, so the services stop writing into it
            // first.
            ioc.GetInstance<ILifecycleService>().Shutdown();
            try { Directory.Delete(root, true); } catch (IOException) { } // a background write may still hold the folder
        }

        [Fact]
        public void BannerIsInsertedUpdatedInPlaceAndRemovedWithTheLastFile()
        {
            var factory = ioc.GetInstance<IBannerProviderFactory>();

            // Plain text in the explorer (no Word editor): the text provider.
            var text = NewMail(OlBodyFormat.olFormatPlain, "Hello");
            var textInfo = new SendShareInfo(ShareOptions.DefaultForSend);
            // The body delegate is read again after each step, because the provider changes the
            // mail in place.
            AddInsertUpdateRemove(factory, text, textInfo, () => text.Body);
            // Once the last file is removed, the plain-text body is back to its original text.
            Assert.Equal("Hello", text.Body);

            // HTML in an inspector, whose editor is Word: the HTML provider works on the window's item.
            var html = NewMail(OlBodyFormat.olFormatHTML, null);
            html.HTMLBody = "<html><body><p>Hello</p></body></html>";
            // Display opens the mail in an inspector, which is the case where the HTML provider
            // works on the window's item.
            html.Display();
            var htmlInfo = new SendShareInfo(ShareOptions.DefaultForSend);
            AddInsertUpdateRemove(factory, html, htmlInfo, () => html.HTMLBody);
            // Removing the banner takes its table out of the HTML while the user's paragraph
            // stays.
            Assert.DoesNotContain(HtmlBannerSend.TableElementId, html.HTMLBody);
            Assert.Contains("Hello", html.HTMLBody);
        }

        /// <summary>
        /// Adds files to the share info and asks the factory for a fresh provider at each step, so
        /// each provider works from the info's current file list.
        /// </summary>
        private static void AddInsertUpdateRemove(IBannerProviderFactory factory, MailItem mail, SendShareInfo info, Func<string> body)
        {
            info.Files.Add(SFFileInfo.NewLocal("first.txt", 10, "first.txt"));
            factory.GetProvider(mail, info).InsertBanner();
            Assert.Contains("first.txt", body());

            info.Files.Add(SFFileInfo.NewLocal("second.txt", 20, "second.txt"));
            factory.GetProvider(mail, info).UpdateBanner();
            Assert.Contains("second.txt", body());
            // The banner's TempID occurs exactly once after the update, so the update replaced the
            // banner instead of adding a second one.
            Assert.Single(Occurrences(body(), info.TempID));

            info.Files.Clear();
            factory.GetProvider(mail, info).UpdateBanner();
            // With no files left, the update removes the banner, and no trace of TempID stays in
            // the body.
            Assert.DoesNotContain(info.TempID, body());
        }

        [Fact]
        public void SavedAttachmentsLandInTheFolderPickedInTheItemBrowser()
        {
            var mail = NewMail(OlBodyFormat.olFormatHTML, "See attached");
            var file = Path.Combine(root, "report.txt");
            File.WriteAllText(file, "quarterly numbers");
            mail.Attachments.Add(file);
            // The mail is saved so the attachment is stored on the item before it is selected.
            mail.Save();
            var explorer = (ExplorerObject)outlook.ActiveExplorer();
            explorer.AddToSelection(mail);

            var client = ioc.GetInstance<IShareFileClient>();
            // The dialog's answer is the child named "Saved" under the top folder; Single fails if
            // there is none or more than one.
            windowManager.Pick = client.Items.GetChildren(client.Items.GetAlias(ItemAlias.Top)).ExecuteAsync().Result.Feed.Single(i => i.Name == "Saved");

            ioc.GetInstance<IAttachmentService>().SaveAttachmentsToShareFileAsync(explorer.Selection).Wait();

            // The upload is checked on disk: the attachment saved into the picked folder must
            // appear as a file under cloud/Saved with the same text.
            Assert.Equal("quarterly numbers", File.ReadAllText(Path.Combine(cloud, "Saved", "report.txt")));
        }

        [Fact]
        public void RequestShareIsCreatedOnSendAndItsLinkIsInTheSentBody()
        {
            var mail = NewMail(OlBodyFormat.olFormatHTML, "Please upload");
            mail.To = "client@example.com";
            // The mail is displayed so that the Inspector window type finds it as the current
            // item.
            mail.Display();

            ioc.GetInstance<IRequestShareService>().AddRequestShareAsync(OutlookWindowType.Inspector, false).Wait();
            // Until the mail is sent, the request share has only a temporary id, and that id marks
            // its place in the body.
            var tempId = mail.GetRequestShareInfoList().Single().TempID;
            Assert.Contains(tempId, mail.HTMLBody);

            // The send as PrepareItemForSend hands it to the upload loop, here processed at once.
            mail.Save();
            // Save gives the mail the EntryID that the send specification uses to find it again.
            var spec = new SendSpecification(mail.EntryID, OlDefaultFolders.olFolderDrafts, mail.GetShareInfoList().ToList(), false,
                mail.Subject ?? string.Empty, new RecipientsByType(), ioc.GetInstance<ISettingsProvider>().ShareFileSettings.User.Id);
            // Waiting for the send processing ensures the share exists and the body is rewritten
            // before the asserts run.
            ioc.GetInstance<IMailService>().ProcessSentMailItemAsync(spec).Wait();
            Assert.True(mail.Sent);

            // Read runs the lambda on the stored cloud data; Single fails unless exactly one
            // request share was created.
            var share = CloudStore.Read(d => d.Shares.Single(s => s.ShareType.Enum == ShareType.Request));
            Assert.Contains(share.Uri.ToString(), mail.HTMLBody);
            // The temporary id has been replaced by the share's link.
            Assert.DoesNotContain(tempId, mail.HTMLBody);
        }

        [Fact]
        public void ReplyToAReceivedEncryptedMailCarriesItsDecryptedText()
        {
            // The main thread's dispatcher, as the add-in's start-up hands it to UIContextAwaiter.
            UIContextAwaiter.Initialize(Dispatcher.CurrentDispatcher);
            // The add-in's encrypted send to the own address; the transport files a copy in the Inbox.
            var mail = NewMail(OlBodyFormat.olFormatHTML, "Meet at the north gate");
            mail.To = "user@example.com";
            // The mail is marked encrypted before it is saved, so the property is stored with it.
            mail.SetIsEncryptedProperty(true);
            mail.Save();
            var spec = new SendSpecification(mail.EntryID, OlDefaultFolders.olFolderDrafts, new List<ShareInfoBase>(), true, "Plans",
                mail.GetRecipientEmails(), ioc.GetInstance<ISettingsProvider>().ShareFileSettings.User.Id);
            ioc.GetInstance<IMailService>().ProcessSentMailItemAsync(spec).Wait();
            // The transport filed its copy last in the Inbox, so GetLast returns the received
            // encrypted mail.
            var received = (MailItemObject)outlook.Session.GetDefaultFolder(OlDefaultFolders.olFolderInbox).Items.GetLast();

            // Selected in the main window, where the encrypted-mail region decrypts it (on a timer thread, which
            // Mono's Windows Forms would otherwise give its own, never pumped, context once the region is made).
            WindowsFormsSynchronizationContext.AutoInstall = false;
            ((ExplorerObject)outlook.ActiveExplorer()).AddToSelection(received);
            // The selection handling is called by hand; this is the step expected to create the
            // encrypted-mail region and its view model for the selected item.
            ioc.GetInstance<IExplorerService>().HandleExplorerSelectionChanged();
            // Up to 100 rounds of about 100 ms each wait for the view model keyed by the item's
            // EntryID to exist and hold decrypted content. If time runs out, the loop just ends
            // and the final assert fails.
            for (var i = 0; i < 100 && !(ioc.ContainsCreated<IEncryptedEmailViewModel>(received.EntryID)
                && ioc.GetInstance<IEncryptedEmailViewModel>(received.EntryID).MessageContent != null); i++)
            {
                // The frame ends when a Background-priority callback runs, which comes after work
                // queued at higher priority, so each round drains the dispatcher queue before
                // sleeping.
                var frame = new DispatcherFrame();
                Dispatcher.CurrentDispatcher.BeginInvoke(DispatcherPriority.Background, new System.Action(() => frame.Continue = false));
                Dispatcher.PushFrame(frame);
                Thread.Sleep(100);
            }

            // Answered: the reply opens in a window.
            var reply = received.Reply();
            reply.Display();
            // The reply's inspector is handed to the activation handler, and the assert then
            // expects the decrypted text in the reply body.
            ioc.GetInstance<IInspectorService>().HandleInspectorActivate(reply.GetInspector);

            Assert.Contains("Meet at the north gate", reply.Body);
        }

        private MailItemObject NewMail(OlBodyFormat format, string body)
        {
            var mail = (MailItemObject)outlook.CreateItem(OlItemType.olMailItem);
            mail.BodyFormat = format;
            // A null body leaves the item's body untouched, for tests that set HTMLBody
            // themselves.
            if (body != null)
            {
                mail.Body = body;
            }
            return mail;
        }

        /// <summary>
        /// Yields the ordinal start index of every occurrence. The next search starts one character
        /// on, so overlapping matches count too: "aa" in "aaa" gives 0 and 1.
        /// </summary>
        private static IEnumerable<int> Occurrences(string text, string part)
        {
            for (var i = text.IndexOf(part, StringComparison.Ordinal); i >= 0; i = text.IndexOf(part, i + 1, StringComparison.Ordinal))
            {
                yield return i;
            }
        }

        /// <summary>
        /// Reports a connection that is always up and never raises a change; adding or removing
        /// handlers does nothing.
        /// </summary>
        private class Connected : IConnectionService
        {
            public event EventHandler<ConnectionChangedEventArgs> ConnectionChanged { add { } remove { } }
            public bool IsConnected() => true;
            public void EvaluateConnectionState() { }
        }

        /// <summary>
        /// Hands back an item browser window (not shown) whose view model holds Pick as the
        /// user's choice.
        /// </summary>
        private class PickingWindowManager : IWindowManager
        {
            public Item Pick { get; set; }

            /// <summary>
            /// The factory is never called. The window is made without running any constructor, and
            /// its finalizer is suppressed because it would run on an object that was never set up.
            /// </summary>
            public TWindow ShowDialog<TWindow>(Func<TWindow> factory, IWin32Window relativeWindow = null) where TWindow : BaseHostWindow
            {
                var window = (TWindow)FormatterServices.GetUninitializedObject(typeof(TWindow));
                GC.SuppressFinalize(window);
                // The private field is looked up on ItemBrowserHost, so TWindow must be that type
                // or derive from it, or SetValue throws.
                typeof(ItemBrowserHost).GetField("viewModel", System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance)
                    .SetValue(window, new PickedFolder { Result = new[] { Pick } });
                return window;
            }

            /// <summary>
            /// Any other dialog fails the test; the warning and error dialogs carry their message
            /// into the exception.
            /// </summary>
            public TWindow Show<TWindow>(IWin32Window relativeWindow = null) where TWindow : BaseHostWindow, new() => throw new NotSupportedException();
            public TWindow Show<TWindow>(Func<TWindow> factory, IWin32Window relativeWindow = null) where TWindow : BaseHostWindow => throw new NotSupportedException();
            public void Remove(BaseHostWindow window) { }
            public DialogResult ShowInfoModal(string message, string title = null, IWin32Window parentWindow = null) => throw new NotSupportedException();
            public DialogResult ShowSuccessModal(string message, string title = null, IWin32Window parentWindow = null) => throw new NotSupportedException();
            public DialogResult ShowWarningModal(string message, string title = null, IWin32Window parentWindow = null) => throw new NotSupportedException(message);
            public DialogResult ShowErrorModal(string message, string title = null, IWin32Window parentWindow = null) => throw new NotSupportedException(message);
            public DialogResult ShowConnectorAuthenticationHost(Uri hostUri, string connectorName, IEnumerable<AuthenticationHeader> authenticationHeaders, out IEnumerable<SfNetworkCredential> credentials) => throw new NotSupportedException();
        }

        private class PickedFolder : IItemBrowserViewModel
        {
            public IEnumerable<Item> Result { get; set; }
            public ShareOptions ShareOptions => null;
            /// <summary>
            /// Resetting completes at once and leaves Result as it was set.
            /// </summary>
            public Task ResetAsync(ItemBrowserOptions options) => Task.CompletedTask;
        }
    }
}
