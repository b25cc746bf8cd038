using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Runtime.Serialization;
using System.Threading;
using System.Threading.Tasks;
using System.Windows.Forms;
using GalaSoft.MvvmLight.Ioc;
using Microsoft.Office.Interop.Outlook;
using Microsoft.Office.Interop.Outlook.InMemory;
using Mitero.Auth.Credentials;
using Mitero.Banner;
using Mitero.Mail;
using Mitero.Services;
using Mitero.Services.Connection;
using Mitero.Services.BannerService;
using Mitero.ShareInfo;
using Mitero.Wpf.Dialogs;
using Mitero.Wpf.Dialogs.ItemBrowser;
using Mitero.Wpf.Models;
using Mitero.Wpf.ViewModels.ItemBrowser;
using ShareFile.Api.Client;
using ShareFile.Api.Client.Models;
using ShareFile.Api.Client.Requests;
using ShareFile.Api.Client.Requests.Providers;
using Xunit;

namespace Mitero.Tests
{
    /// <summary>
    /// Banners, save-to-cloud and request shares in the in-memory Outlook, with the add-in started and
    /// signed in to the cloud stand-in kept in a temporary folder.
    /// </summary>
    [Collection("Add-in")]
    public class JobsTests : IDisposable
    {
        private readonly string root = Path.Combine(Path.GetTempPath(), "mitero-jobs-" + Guid.NewGuid().ToString("N"));
        private readonly string cloud;
        private readonly ApplicationObject outlook = new ApplicationObject("user@example.com");
        private readonly AddinModule module = new AddinModule();

        public JobsTests()
        {
            cloud = Path.Combine(root, "cloud");
            Directory.CreateDirectory(Path.Combine(cloud, "Saved"));
            Environment.SetEnvironmentVariable(Globals.AppDataOverrideVariable, Path.Combine(root, "appdata"));
            Environment.SetEnvironmentVariable(CloudStore.RootVariable, cloud);
            // No main-thread queue: the module's messages are handled at once, on the caller's thread.
            SynchronizationContext.SetSynchronizationContext(null);
            module.RaiseStartup(outlook);
            Assert.True(ServiceLocator.Current.GetInstance<ILoginService>().LogIn().Result);

            // The connection check asks the service's public status address, which is not on this
            // machine; the ribbon jobs are built again with a connection that is up.
            var ioc = Ioc.ServiceLocator;
            ioc.Unregister<IConnectionService>();
            ioc.Register<IConnectionService, Connected>();
            ioc.Unregister<IAttachmentService>();
            ioc.Register<IAttachmentService, AttachmentService>();
            ioc.Unregister<IRequestShareService>();
            ioc.Register<IRequestShareService, RequestShareService>();
        }

        public void Dispose()
        {
            module.RaiseShutdown();
            Directory.Delete(root, true);
        }

        [Fact]
        public void BannerIsInsertedUpdatedInPlaceAndRemovedWithTheLastFile()
        {
            var factory = ServiceLocator.Current.GetInstance<IBannerProviderFactory>();

            // Plain text in the explorer (no Word editor): the text provider.
            var text = NewMail(OlBodyFormat.olFormatPlain, "Hello");
            var textInfo = new SendShareInfo(ShareOptions.DefaultForSend);
            AddInsertUpdateRemove(factory, text, textInfo, () => text.Body);
            Assert.Equal("Hello", text.Body);

            // HTML in an inspector, whose editor is Word: the HTML provider works on the window's item.
            var html = NewMail(OlBodyFormat.olFormatHTML, null);
            html.HTMLBody = "<html><body><p>Hello</p></body></html>";
            html.Display();
            var htmlInfo = new SendShareInfo(ShareOptions.DefaultForSend);
            AddInsertUpdateRemove(factory, html, htmlInfo, () => html.HTMLBody);
            Assert.DoesNotContain(HtmlBannerSend.TableElementId, html.HTMLBody);
            Assert.Contains("Hello", html.HTMLBody);
        }

        private static void AddInsertUpdateRemove(IBannerProviderFactory factory, MailItem mail, SendShareInfo info, Func<string> body)
        {
            info.Files.Add(SFFileInfo.NewLocal("first.txt", 10, "first.txt"));
            factory.GetProvider(mail, info).InsertBanner();
            Assert.Contains("first.txt", body());

            info.Files.Add(SFFileInfo.NewLocal("second.txt", 20, "second.txt"));
            factory.GetProvider(mail, info).UpdateBanner();
            Assert.Contains("second.txt", body());
            Assert.Single(Occurrences(body(), "first.txt"));

            info.Files.Clear();
            factory.GetProvider(mail, info).UpdateBanner();
            Assert.DoesNotContain(info.TempID, body());
        }

        [Fact]
        public void SavedAttachmentsLandInTheFolderPickedInTheItemBrowser()
        {
            var mail = NewMail(OlBodyFormat.olFormatHTML, "See attached");
            var file = Path.Combine(root, "report.txt");
            File.WriteAllText(file, "quarterly numbers");
            mail.Attachments.Add(file);
            mail.Save();
            var explorer = (ExplorerObject)outlook.ActiveExplorer();
            explorer.AddToSelection(mail);

            var client = ServiceLocator.Current.GetInstance<IShareFileClient>();
            var saved = client.Items.GetChildren(client.Items.GetAlias(ItemAlias.Top)).ExecuteAsync().Result.Feed.Single(i => i.Name == "Saved");
            PickInItemBrowser(saved);

            ServiceLocator.Current.GetInstance<IAttachmentService>().SaveAttachmentsToShareFileAsync(explorer.Selection).Wait();

            Assert.Equal("quarterly numbers", File.ReadAllText(Path.Combine(cloud, "Saved", "report.txt")));
        }

        [Fact]
        public void RequestShareIsCreatedOnSendAndItsLinkIsInTheSentBody()
        {
            var mail = NewMail(OlBodyFormat.olFormatHTML, "Please upload");
            mail.To = "client@example.com";
            mail.Display();

            ServiceLocator.Current.GetInstance<IRequestShareService>().AddRequestShareAsync(OutlookWindowType.Inspector, false).Wait();
            var tempId = mail.GetRequestShareInfoList().Single().TempID;
            Assert.Contains(tempId, mail.HTMLBody);

            mail.Send();
            Assert.True(SpinWait.SpinUntil(() => mail.Sent, TimeSpan.FromSeconds(30)));

            var share = CloudStore.Read(d => d.Shares.Single(s => s.ShareType.Enum == ShareType.Request));
            Assert.Contains(share.Uri.ToString(), mail.HTMLBody);
            Assert.DoesNotContain(tempId, mail.HTMLBody);
        }

        private MailItemObject NewMail(OlBodyFormat format, string body)
        {
            var mail = (MailItemObject)outlook.CreateItem(OlItemType.olMailItem);
            mail.BodyFormat = format;
            if (body != null)
            {
                mail.Body = body;
            }
            return mail;
        }

        private static IEnumerable<int> Occurrences(string text, string part)
        {
            for (var i = text.IndexOf(part, StringComparison.Ordinal); i >= 0; i = text.IndexOf(part, i + 1, StringComparison.Ordinal))
            {
                yield return i;
            }
        }

        /// <summary>
        /// The item browser is a WPF view, which Mono lacks: the window manager hands back a browser
        /// window whose view model holds <paramref name="folder"/> as the user's pick.
        /// </summary>
        private static void PickInItemBrowser(Item folder)
        {
            var ioc = Ioc.ServiceLocator;
            ioc.Unregister<IWindowManager>();
            ioc.Register<IWindowManager>(() => new PickingWindowManager(folder));
            ioc.Unregister<IAttachmentService>();
            ioc.Register<IAttachmentService, AttachmentService>();
        }

        private class Connected : IConnectionService
        {
            public event EventHandler<ConnectionChangedEventArgs> ConnectionChanged { add { } remove { } }
            public bool IsConnected() => true;
            public void EvaluateConnectionState() { }
        }

        private class PickingWindowManager : IWindowManager
        {
            private readonly Item folder;

            public PickingWindowManager(Item folder) => this.folder = folder;

            public TWindow ShowDialog<TWindow>(Func<TWindow> factory, IWin32Window relativeWindow = null) where TWindow : BaseHostWindow
            {
                var window = (TWindow)FormatterServices.GetUninitializedObject(typeof(TWindow));
                GC.SuppressFinalize(window);
                typeof(ItemBrowserHost).GetField("viewModel", System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance)
                    .SetValue(window, new PickedFolder { Result = new[] { folder } });
                return window;
            }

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
            public Task ResetAsync(ItemBrowserOptions options) => Task.CompletedTask;
        }
    }
}
