/*
 * Exercises the dialogs' view models against the add-in's full service wiring and a cloud store
 * kept in a temporary folder. The constructor seeds a Reports folder with three files and points
 * the cloud store and app data at the folder. It starts the token endpoint server and installs a
 * fresh global container, messenger and view model locator. It then registers the services with a
 * ViewModelProvider, exchanges a code for a token, stores the token, checks the connection and
 * logs in. Each test drives one surface: an options page, link expiry refresh, the item browser
 * and its validators, or the message header. OpenReportsAsync and Select are shared steps used by
 * several tests. Dispose undoes the setup and restores the earlier global objects.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Security.Cryptography.X509Certificates;
using System.Threading.Tasks;
using GalaSoft.MvvmLight.Ioc;
using Microsoft.Office.Interop.Outlook;
using Microsoft.Office.Interop.Outlook.InMemory;
using Mitero;
using Mitero.Auth;
using Mitero.Mail;
using Mitero.Services;
using Mitero.Services.Connection;
using Mitero.ShareInfo;
using Mitero.Wpf.Messages;
using Mitero.Wpf.Models;
using Mitero.Wpf.ViewModels.ItemBrowser;
using Mitero.Wpf.ViewModels.MessageHeader;
using Mitero.Wpf.ViewModels.OptionsDialog;
using ShareFile.Api.Client;
using ShareFile.Api.Client.Exceptions;
using ShareFile.Api.Client.Models;
using ShareFile.Api.Client.Requests.Providers;
using ShareFile.Api.Client.Security.Authentication.OAuth2;
using VdaTokenEndpoint;
using Xunit;
using CloudFile = ShareFile.Api.Client.Models.File;

namespace Mitero.Tests
{
    /// <summary>
    /// The dialogs' view models as the add-in joins them (ServiceRegister and ViewModelProvider),
    /// signed in to the cloud stand-in kept in a temporary folder.
    /// </summary>
    [Collection("Add-in")]
    public class ViewModelTests : IDisposable
    {
        private readonly string root;
        private readonly string cloud;
        private readonly SimpleIoc ioc;
        private readonly TokenEndpointServer server;
        private readonly string oldCloudRoot = Environment.GetEnvironmentVariable(CloudStore.RootVariable);
        private readonly string oldAppData = Environment.GetEnvironmentVariable(Globals.AppDataOverrideVariable);
        /// <summary>
        /// Captured by a field initializer before the constructor replaces the three globals, so
        /// Dispose can put the earlier ones back.
        /// </summary>
        private readonly (SimpleIoc, GalaSoft.MvvmLight.Messaging.IMessenger, ViewModelLocator) oldIoc = (Ioc.ServiceLocator, Ioc.Messenger, Ioc.ViewModelLocator);

        /// <summary>
        /// The token names the control plane of the token endpoint stand-in, which answers the
        /// program's own connection check (its host resolves here after start.sh --setup-only).
        /// </summary>
        public ViewModelTests()
        {
            root = Path.Combine(Path.GetTempPath(), "mitero-vm-" + Guid.NewGuid().ToString("n"));
            cloud = Path.Combine(root, "cloud");
            // Reports holds files of 1, 2 and 3 bytes. The browser tests expect exactly these
            // names, and c.exe is the file the view-only check refuses.
            Directory.CreateDirectory(Path.Combine(cloud, "Reports"));
            System.IO.File.WriteAllText(Path.Combine(cloud, "Reports", "a.txt"), "a");
            System.IO.File.WriteAllText(Path.Combine(cloud, "Reports", "b.pdf"), "bb");
            System.IO.File.WriteAllText(Path.Combine(cloud, "Reports", "c.exe"), "ccc");
            Environment.SetEnvironmentVariable(CloudStore.RootVariable, cloud);
            Environment.SetEnvironmentVariable(Globals.AppDataOverrideVariable, Path.Combine(root, "appdata"));
            server = new TokenEndpointServer(new X509Certificate2(TokenEndpointServer.DefaultPfxPath, TokenEndpointServer.DefaultPfxPassword));
            // Port 0 lets the system pick a free port; the token request below names the port
            // returned here.
            int port = server.Start(IPAddress.Loopback, 0);

            ioc = new SimpleIoc();
            // View models built with new in the tests take no arguments, and they reach the
            // settings and messenger through these globals.
            Ioc.ServiceLocator = ioc;
            Ioc.Messenger = new GalaSoft.MvvmLight.Messaging.Messenger();
            Ioc.ViewModelLocator = new ViewModelLocator();
            // Registered before RegisterServices, so that services which take the Outlook
            // application resolve to this in-memory one.
            ioc.Register<Application>(() => new ApplicationObject("me@localhost"));
            new ServiceRegister().RegisterServices(ioc, new ViewModelProvider());

            // A constructor cannot await, so the exchange blocks until it completes.
            var token = ioc.GetInstance<IOAuthServiceFactory>().GetInstance().ExchangeAuthorizationCodeAsync(
                new OAuthAuthorizationCode { Code = "tests", Subdomain = "acme", ApiControlPlane = $"vda-sso.test:{port}" }).GetAwaiter().GetResult();
            var settings = ioc.GetInstance<ISettingsProvider>();
            // The token has to be in auth settings before the connection check and login, which
            // depend on it.
            settings.AuthSettings.Token = token;
            ioc.GetInstance<IConnectionService>().EvaluateConnectionState();
            Assert.True(ioc.GetInstance<ILoginService>().LogIn().GetAwaiter().GetResult());
            Assert.NotNull(settings.ShareFileSettings.User);
        }

        public void Dispose()
        {
            // Removes the handlers that a test registered with this instance as the recipient,
            // such as the warning list.
            Ioc.Messenger.Unregister(this);
            // Services are stopped before the server and the folder go away, so none of them is
            // still using either.
            ioc.GetInstance<ILifecycleService>().Shutdown();
            server.Stop();
            (Ioc.ServiceLocator, Ioc.Messenger, Ioc.ViewModelLocator) = oldIoc;
            Environment.SetEnvironmentVariable(CloudStore.RootVariable, oldCloudRoot);
            Environment.SetEnvironmentVariable(Globals.AppDataOverrideVariable, oldAppData);
            try { Directory.Delete(root, true); } catch (IOException) { } // a background write may still hold the folder
        }

        [Fact]
        public void OptionPageSavesItsSettingsAndUseDefaultsRestoresThem()
        {
            var settings = ioc.GetInstance<ISettingsProvider>().OutlookSettings;
            var page = new AttachFilesOptionsViewModel();
            var initial = page.NotificationsOnDownloads;
            // Use defaults is off while the page still shows the default values.
            Assert.False(page.UseDefaultsCommand.CanExecute(null));

            page.NotificationsOnDownloads = !initial;
            Assert.True(page.UseDefaultsCommand.CanExecute(null));
            // Saving writes the page's value into the Outlook settings right away, as the next
            // assertion reads.
            page.SaveCommand.Execute(null);
            Assert.Equal(!initial, (bool)settings.NotifyOnDownload.Value);

            // A page built after the save starts from the saved value.
            var reopened = new AttachFilesOptionsViewModel();
            Assert.Equal(!initial, reopened.NotificationsOnDownloads);
            reopened.UseDefaultsCommand.Execute(null);
            Assert.Equal(initial, reopened.NotificationsOnDownloads);
            reopened.SaveCommand.Execute(null);
            Assert.Equal(initial, (bool)settings.NotifyOnDownload.Value);
            // After Use defaults and Save, the value is the default again and no local value
            // remains.
            Assert.False(settings.NotifyOnDownload.IsLocal);

            // A saved download limit is put back too, and the request page starts at its defaults.
            settings.MaxDownloads = settings.MaxDownloads.Set(5);
            // A local download limit, set apart from any page, is enough to turn Use defaults on.
            var limited = new AttachFilesOptionsViewModel();
            Assert.True(limited.UseDefaultsCommand.CanExecute(null));
            limited.UseDefaultsCommand.Execute(null);
            limited.SaveCommand.Execute(null);
            // Use defaults followed by Save also clears the local download limit.
            Assert.False(settings.MaxDownloads.IsLocal);
            ioc.GetInstance<ISettingsProvider>().ShareFileSettings.User.CanUseFileBox = false;
            // With the file box turned off for the user, the request files page starts with Use
            // defaults off.
            Assert.False(new RequestFilesOptionsViewModel().UseDefaultsCommand.CanExecute(null));
        }

        [Fact]
        public async Task FileBoxExpiryLimitCapsALongerSavedLinkExpiry()
        {
            var settings = ioc.GetInstance<ISettingsProvider>();
            // Six months is longer than the file box's 7 days, so the refresh below has to shorten
            // it.
            settings.OutlookSettings.LinkExpiration = settings.OutlookSettings.LinkExpiration.Set(Expiration.SixMonths);
            // With no share limit on the account, the file box's limit applies.
            settings.ShareFileSettings.Account.Preferences.ShareIDMaxExpirationDays = -1;
            // Worked case: with no account limit (-1), the cap is 7 days, so SixMonths becomes
            // OneWeek after the refresh.
            settings.ShareFileSettings.FileBox.ExpirationDays = 7;

            await settings.OutlookSettings.RefreshFromApiAsync(ioc.GetInstance<IShareFileClient>());

            Assert.Equal(Expiration.OneWeek, (Expiration)settings.OutlookSettings.LinkExpiration.Value);
        }

        [Fact]
        public async Task ItemBrowserListsFoldersAndChildrenAndReturnsTheSelectedFiles()
        {
            var browser = await OpenReportsAsync(new ItemBrowserOptions { ItemBrowserUsage = ItemBrowserUsage.SendShare, ShareLatestVersion = false });
            // Names are sorted before comparing, because the listing order is not part of what is
            // checked.
            Assert.Equal(new[] { "a.txt", "b.pdf", "c.exe" }, browser.Items.Select(i => i.Name).OrderBy(n => n));

            Select(browser, "a.txt", "b.pdf");
            // AcceptAsync returns true when the selection passes validation, and Result then holds
            // exactly the selected files.
            Assert.True(await browser.AcceptAsync());
            Assert.Equal(new[] { "a.txt", "b.pdf" }, browser.Result.Select(i => i.Name).OrderBy(n => n));
        }

        [Fact]
        public async Task SelectedItemsValidatorsRejectViewOnlyZoneAndShareLatest()
        {
            // The capability is removed from the stored account, and the capability service is
            // then made to read it again.
            CloudStore.Update(d => d.Capabilities.Remove(CapabilityName.OutlookSharingLatestVersion));
            // Sign-in cached the account's capabilities; read them again as the next sign-in would.
            await ioc.GetInstance<Mitero.Services.Capabilities.ICapabilityService>().GetAccountCapabilitiesAsync(force: true);

            // View only: a file the account cannot show as a preview is refused.
            var browser = await OpenReportsAsync(new ItemBrowserOptions { ItemBrowserUsage = ItemBrowserUsage.SendShare, ViewOnly = true, ShareLatestVersion = false });
            Select(browser, "c.exe");
            // The refused pick leaves Result null, which is the outcome a caller would see.
            Assert.False(await browser.AcceptAsync());
            Assert.Null(browser.Result);

            // Zone: items of two zones cannot go in one share.
            browser = await OpenReportsAsync(new ItemBrowserOptions { ItemBrowserUsage = ItemBrowserUsage.SendShare, ShareLatestVersion = false });
            Select(browser, "a.txt");
            // A file with zone "zother", which is not in the store, is selected next to a.txt, so
            // the share would span two zones.
            new FileViewModel(new CloudFile { Id = "elsewhere", Name = "x.txt", Zone = new Zone { Id = "zother" } }, browser).SelectCommand.Execute(null);
            Assert.False(await browser.AcceptAsync());

            // Share latest: without the capability the pick goes through with a warning.
            browser = await OpenReportsAsync(new ItemBrowserOptions { ItemBrowserUsage = ItemBrowserUsage.SendShare, ShareLatestVersion = true });
            var warnings = new List<ValidationErrorMessage>();
            // The browser is passed as the token, so only messages sent with that token reach the
            // list.
            Ioc.Messenger.Register<ValidationErrorMessage>(this, browser, warnings.Add);
            Select(browser, "a.txt");
            Assert.True(await browser.AcceptAsync());
            // The pick is accepted, yet exactly one warning is sent about share latest.
            Assert.Single(warnings);
        }

        [Fact]
        public async Task MessageHeaderRevokesTheShareOfASentMessage()
        {
            var client = ioc.GetInstance<IShareFileClient>();
            var browser = await OpenReportsAsync(new ItemBrowserOptions { ItemBrowserUsage = ItemBrowserUsage.SendShare, ShareLatestVersion = false });
            var file = browser.Items.Single(i => i.Name == "a.txt").Item;
            // The share is created straight through the client on a.txt, apart from the browser's
            // accept path.
            var share = await client.Shares.Create(new Share { ShareType = new SafeEnum<ShareType> { Enum = ShareType.Send }, Items = new List<Item> { file } }).ExecuteAsync();

            var mail = (MailItem)new ApplicationObject("me@localhost").CreateItem(OlItemType.olMailItem);
            // The transport headers name the share by its API URI, which the header view model
            // uses to find it.
            mail.SetMessageClassAndTransportHeaders(false, new ShareInfoBase[] { new SendShareInfo(ShareOptions.DefaultForSend) { ApiUri = share.url.AbsoluteUri } });

            var header = ioc.GetInstance<IMessageHeaderViewModel>();
            await header.InitializeAsync(mail);
            // The header can display because it found the share named in the mail.
            Assert.True(header.CanDisplay);

            await header.RevokeShareAccessAsync();
            Assert.False(header.CanDisplay);
            // After the revoke, fetching the share fails with ODataException, so the share itself
            // is gone and not just hidden.
            await Assert.ThrowsAsync<ODataException>(() => client.Shares.Get(share.url).ExecuteAsync());
        }

        /// <summary>
        /// Opens a fresh browser on the account's top folder, then its Reports folder.
        /// </summary>
        private async Task<ItemBrowserViewModel> OpenReportsAsync(ItemBrowserOptions options)
        {
            var browser = (ItemBrowserViewModel)ioc.GetInstance<IItemBrowserViewModel>();
            await browser.ResetAsync(options);
            // Path[0] is the top of the browser's path. The folder item with the same ID is
            // opened, and Single throws unless exactly one matches.
            var top = browser.Items.OfType<FolderViewModel>().Single(f => f.Folder.Id == browser.Path[0].Folder.Id);
            await browser.OpenFolderAsync(top);
            // The test setup created Reports, and Single fails the test if it is missing or found
            // twice.
            await browser.OpenFolderAsync(browser.Items.OfType<FolderViewModel>().Single(f => f.Name == "Reports"));
            return browser;
        }

        private static void Select(ItemBrowserViewModel browser, params string[] names)
        {
            // Names that match no item are skipped without error. Each matching item is selected
            // through its own command, as a click would do.
            foreach (var item in browser.Items.Where(i => names.Contains(i.Name)))
            {
                item.SelectCommand.Execute(null);
            }
        }
    }
}
