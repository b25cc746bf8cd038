/*
 * Wires the add-in's services into a SimpleIoc container, mostly as interface-to-class mappings or
 * as factory lambdas that run only when a type is resolved. RegisterServices first registers the
 * HTTP handler, clock and logger, then the core services and feature flags, then analytics, the
 * ShareFile data client, auth and reporting, and last each view-model provider in the order given.
 * Order matters wherever a step resolves instances right away: analytics reads the group-policy
 * and time-zone services to pick its implementation, and reporting reads the flag registry, so
 * those must already be registered. Each step logs its start and end, and logs then rethrows any
 * failure.
 */
using System;
using System.Collections.Generic;
using System.IO.Abstractions;
using System.Net;
using System.Net.Http;
using System.Threading;
using AddinExpress.MSO;
using Obrotro.ContentCollaboration.Libraries.FluentFlags;
using GalaSoft.MvvmLight.Ioc;
using HtmlAgilityPack;
using Mitero.Auth;
using Mitero.Auth.Connector;
using Mitero.Auth.Credentials;
using Mitero.Auth.SAML;
using Mitero.Auth.VdaSSO;
using Mitero.Auth.WebPop;
using Mitero.Exceptions;
using Mitero.Extensions;
using Mitero.Factory;
using Mitero.FeatureFlag;
using Mitero.Fetchers;
using Mitero.Helpers;
using Mitero.Services.BannerService;
using Mitero.Services.Capabilities;
using Mitero.Services.Analytics;
using Mitero.Services.Analytics.Events;
using Mitero.Services.Banner;
using Mitero.Services.Connection;
using Mitero.Services.Reporting;
using Mitero.Settings;
using Mitero.Wpf.ViewModels.ItemBrowser.Actions;
using Mitero.Wpf.ViewModels.ItemBrowser.Filters;
using ShareFile.Api.Client;
using ShareFile.Api.Client.Models;
using ShareFile.Api.Client.Security.Authentication.OAuth2;
using Mitero.Services.WebView2;
using ShareFile.Client.Pendo;
using ShareFile.Pendo.Client.Settings;
using Outlook = Microsoft.Office.Interop.Outlook;
using JalvaRa.Network;
using Sentry.Extensibility;

namespace Mitero.Services
{
    /// <summary>
    /// Holds no state of its own; everything it sets up lives in the container passed to
    /// RegisterServices.
    /// </summary>
    public class ServiceRegister : IServiceRegister
    {
        /// <summary>
        /// Prefixes every log line from this class so registration messages can be found in the
        /// shared log.
        /// </summary>
        private const string LogPrefix = "[ServiceRegister]";

        /// <summary>
        /// Registers all services, then lets each provider add its view models, which can depend on
        /// anything registered before them; any exception is logged and rethrown, so a failed
        /// registration stops the caller.
        /// </summary>
        public void RegisterServices(SimpleIoc ioc, params IViewModelProvider[] providers)
        {
            // Runs before the logger exists, so a failure here is not logged by the catch block
            // below.
            RegisterHttpHandler(ioc);

            ioc.TryRegister<IClock, SystemClock>();
            // The logger is registered and resolved outside the try block because the catch and
            // finally blocks need it to report failures.
            ioc.TryRegister<ILoggingService>(()=>
            {
                return new LoggingService("log.txt");
            });
            // Resolving here builds the logger now, and the same instance is then handed to every
            // Register helper and provider.
            var loggingService = ioc.GetInstance<ILoggingService>();
            loggingService.Info($"{LogPrefix} Registering services");
            try
            {
                ioc.TryRegister<IFileSystem, FileSystem>();
                ioc.TryRegister<ICultureService, CultureService>();
                ioc.TryRegister<IRegistryService, RegistryService>();
                ioc.TryRegister<IConnectionService, ConnectionService>();
                // Read from the running add-in module each time the factory runs, so resolving
                // this only works once the add-in module has been created.
                ioc.TryRegister<Outlook.Application>(() => (ADXAddinModule.CurrentInstance as AddinModule).OutlookApp);
                ioc.TryRegister<IVersionService, VersionService>();
                ioc.TryRegister<IWindowManager, WindowManager>();
                // The add-in module itself serves as the Outlook messaging service; the cast
                // yields null if the current instance is not an AddinModule.
                ioc.TryRegister<IOutlookMessaging>(() => ADXAddinModule.CurrentInstance as AddinModule);
                ioc.TryRegister<IDelayedActionService, DelayedActionService>();
                ioc.TryRegister<IBannerService, Banner.BannerService>();
                // Uses the current add-in module as the ribbon control source, cast with as, so a
                // module that does not implement IRibbonControls yields null.
                ioc.TryRegister<IRibbonControls>(() => ADXAddinModule.CurrentInstance as IRibbonControls);
                ioc.TryRegister<IRibbonService, RibbonService>();
                ioc.TryRegister<ILifecycleService, LifecycleService>();
                // The inner lambda resolves ICapabilityService only when the factory is invoked,
                // so it may be registered after this line; each call wraps the given object in a
                // new ItemCapabilities.
                ioc.TryRegister<ItemCapabilities.Factory>(() => new ItemCapabilities.Factory(obj =>
                    new ItemCapabilities(ioc.GetInstance<ICapabilityService>(), obj)));
                ioc.TryRegister<ICapabilityService, CapabilityService>();
                ioc.TryRegister<IAttachmentService, AttachmentService>();
                ioc.TryRegister<IRequestShareService, RequestShareService>();
                ioc.TryRegister<IEncryptedEmailService, EncryptedEmailService>();
                ioc.TryRegister<IWorkflowService, WorkflowService>();
                ioc.TryRegister<IUpdateService, UpdateService>();
                ioc.TryRegister<IExplorerService, ExplorerService>();
                ioc.TryRegister<IInspectorService, InspectorService>();
                ioc.TryRegister<ISettingsProvider, SettingsProvider>();
                ioc.TryRegister<ICredentialStorageProvider, CredentialStorageProvider>();
                ioc.TryRegister<IUploadService, UploadService>();
                ioc.TryRegister<ISendShareService, SendShareService>();
                ioc.TryRegister<IMailService, MailService>();
                ioc.TryRegister<IHttpWebRequestService, HttpWebRequestService>();
                ioc.TryRegister<IGpoService, GpoService>();
                ioc.TryRegister<IRecentFilesProvider, RecentFilesProvider>();
                ioc.TryRegister<IItemFetcher, ItemFetcher>();
                ioc.TryRegister<IItemActionProviderFactory, ItemActionProviderFactory>();
                ioc.TryRegister<IItemFilterProviderFactory, ItemFilterProviderFactory>();
                ioc.TryRegister<IBannerProviderFactory, BannerProviderFactory>();
                // Built by hand because it needs a file path: the device id file sits under the
                // application data folder as deviceId.dat.
                ioc.TryRegister<IDeviceIdProvider>(() =>
                    new DeviceIdProvider(ioc.GetInstance<ILoggingService>(), ioc.GetInstance<IRegistryService>(),
                        System.IO.Path.Combine(Globals.AppDataPath, "deviceId.dat")));
                ioc.TryRegister<IConfigurationService, ConfigurationService>();
                ioc.TryRegister<IItemEventsClassFactory, ItemEventsClassFactory>();
                ioc.TryRegister<IAppConfigSettingsProvider, AppConfigSettingsProvider>();
                ioc.TryRegister<IFeatureSettings, FeatureSettings>();
                ioc.TryRegister<IWebView2Service, WebView2Service>();
                ioc.TryRegister<IShellMessageHelper, ShellMessageHelper>();

                // These two use the container's Register directly instead of TryRegister.
                ioc.Register<IAccountStorageEnforcementService, AccountStorageEnforcementService>();
                ioc.Register<IStorageExceededExceptionDecider, StorageExceededExceptionDecider>();

                // Must come before RegisterReportingServices, which resolves the flag registry and
                // runs a flag from it.
                ioc.RegisterFeatureFlags(loggingService);

                // Analytics resolves IGpoService at registration time, so it must come after that
                // service is registered above.
                RegisterAnalyticsService(ioc, loggingService);
                RegisterShareFileDataClient(ioc, loggingService);
                RegisterAuthServices(ioc, loggingService);

                RegisterReportingServices(ioc, loggingService);

                // Starts at 1 so log lines number providers from one; with two providers they read
                // provider 1 and provider 2, and with none the loop logs nothing.
                int providerCount = 1;
                foreach (var provider in providers)
                {
                    loggingService.Info($"{LogPrefix} Registering view models for provider {providerCount}");
                    providerCount++;
                    provider.RegisterViewModels(ioc, loggingService);
                }
            }
            catch (Exception ex)
            {
                loggingService.Error(ex, $"{LogPrefix} Exception thrown during service registration");
                throw;
            }
            finally
            {
                // Logged even when registration failed, just after the error entry.
                loggingService.Info($"{LogPrefix} DONE Registering services");
            }
        }

        /// <summary>
        /// Gives the shared HttpClientHandler the system proxy, so HTTP traffic follows the
        /// machine's proxy settings.
        /// </summary>
        private static void RegisterHttpHandler(SimpleIoc ioc)
        {
            ioc.TryRegister<HttpMessageHandler>(() =>
            {
                var proxy = WebRequest.GetSystemWebProxy();
                // Presents the signed-in user's default network credentials to the proxy, for
                // proxies that require authentication.
                proxy.Credentials = CredentialCache.DefaultCredentials;
                return new HttpClientHandler
                {
                    UseProxy = true,
                    Proxy = proxy,
                };
            });
        }

        /// <summary>
        /// Registers analytics event groups and picks either the Pendo-backed service or a stub, a
        /// choice made once, here, from group policy and the time zone.
        /// </summary>
        private static void RegisterAnalyticsService(SimpleIoc ioc, ILoggingService logger)
        {
            try
            {
                ioc.TryRegister<IAnalyticsRestrictions, AnalyticsRestrictions>();
                ioc.TryRegister<IPendoSettings>(() => new PendoSettings
                {
                    TrackEventSecretKey = "<pendo-track-event-secret-key>"
                });

                ioc.TryRegister<IHelpEvents, HelpEvents>();
                ioc.TryRegister<IOptionsEvents, OptionsEvents>();
                ioc.TryRegister<IShareActionSettingEvents, ShareActionSettingEvents>();
                ioc.TryRegister<ILoginEvents, LoginEvents>();
                ioc.TryRegister<IWorkflowEvents, WorkflowEvents>();
                ioc.TryRegister<IAttachmentEvents, AttachmentEvents>();
                ioc.TryRegister<IMailEvents, MailEvents>();

                // The event types and the Pendo client are always registered, even when the stub
                // is chosen below, so anything depending on them still resolves.
                // SimpleIoc does not build Lazy<T> arguments, so the event groups are handed over here.
                ioc.TryRegister<IAnalyticsEvents>(() => new AnalyticsEvents(
                    new Lazy<IHelpEvents>(ioc.GetInstance<IHelpEvents>), new Lazy<ILoginEvents>(ioc.GetInstance<ILoginEvents>),
                    new Lazy<IMailEvents>(ioc.GetInstance<IMailEvents>), new Lazy<IOptionsEvents>(ioc.GetInstance<IOptionsEvents>),
                    new Lazy<IShareActionSettingEvents>(ioc.GetInstance<IShareActionSettingEvents>),
                    new Lazy<IWorkflowEvents>(ioc.GetInstance<IWorkflowEvents>), new Lazy<IAttachmentEvents>(ioc.GetInstance<IAttachmentEvents>)));
                // Registered before the choice below so it resolves whichever analytics service is
                // picked.
                ioc.TryRegister<IPendoClient, PendoClient>();
                // Both services are built here, during registration, because the decision below is
                // needed before IAnalyticsService can be registered.
                var gpoService = ioc.GetInstance<IGpoService>();
                var analyticsRestrictions = ioc.GetInstance<IAnalyticsRestrictions>();

                // A null AllowAnalytics counts as allowed: null or true with an unrestricted time
                // zone picks Pendo, while false, or a restricted time zone, picks the stub.
                if ((gpoService.AllowAnalytics ?? true) && !analyticsRestrictions.IsRestrictedTimeZone())
                {
                    ioc.TryRegister<IAnalyticsService, PendoAnalyticsService>();
                }
                else
                {
                    ioc.TryRegister<IAnalyticsService, AnalyticsServiceStub>();
                }
            }
            catch (Exception ex)
            {
                logger.Error(ex, "[ServiceRegister] Exception thrown while registering analytics service");
                throw;
            }
            finally
            {
                logger.Info("[ServiceRegister] DONE Registering Analytics Service");
            }
        }


        /// <summary>
        /// Registers the authentication providers (VDA SSO, SAML, connector, web pop-up, OAuth) and
        /// the login service that builds on them; nothing is resolved here.
        /// </summary>
        private void RegisterAuthServices(SimpleIoc ioc, ILoggingService logger)
        {
            logger.Info($"{LogPrefix} registering auth services");

            try
            {
                ioc.TryRegister<IVdaSsoAuthentication, VdaSsoAuthentication>();
                ioc.TryRegister<IVdaSsoTokenStorageProvider, VdaSsoTokenStorageProvider>();
                ioc.TryRegister<IVdaSsoTokenProvider, VdaSsoTokenProvider>();
                ioc.TryRegister<ISamlAuthentication, SamlAuthentication>();
                ioc.TryRegister<ISamlAuthTokenProvider, SamlAuthTokenProvider>();
                ioc.TryRegister<IConnectorAuthService, ConnectorAuthService>();
                ioc.TryRegister<IWebPopAuthTokenProvider, WebPopAuthTokenProvider>();
                ioc.TryRegister<IOAuthServiceFactory, OAuthServiceFactory>();
                ioc.TryRegister<IOAuthTokenProvider, OAuthTokenProvider>();
                ioc.TryRegister<ILoginService, LoginService>();
            }
            catch (Exception ex)
            {
                logger.Error(ex, $"{LogPrefix} Exception thrown registering auth services");
                throw;
            }
            finally
            {
                logger.Info($"{LogPrefix} DONE registering auth services");
            }
        }

        
        /// <summary>
        /// Registers the offline error store and the Sentry hub as lazy factories, then runs the
        /// reporting feature flag immediately.
        /// </summary>
        private void RegisterReportingServices(SimpleIoc ioc, ILoggingService logger)
        {
            logger.Info($"{LogPrefix} registering reporting services");

            try
            {
                // The log lines inside this factory appear when the store is first resolved, not
                // during registration, and exceptions reach whoever resolves it.
                ioc.TryRegister<IOfflineErrorLogStore<Sentry.SentryEvent>>(() =>
                {
                    try
                    {
                        logger.Info($"{LogPrefix} Instantiating OfflineErrorLogStore");
                        return new OfflineErrorLogStore<Sentry.SentryEvent>(ioc.GetInstance<ILoggingService>(), ioc.GetInstance<IFileSystem>(), "SentryIO");
                    }
                    catch (Exception ex)
                    {
                        logger.Error(ex, $"{LogPrefix} Exception thrown instantiating OfflineErrorLogStore");
                        throw;
                    }
                    finally
                    {
                        logger.Info($"{LogPrefix} DONE Instantiating OfflineErrorLogStore");
                    }
                });


                ioc.TryRegister<Sentry.IHub>(() =>
                {
                    try
                    {
                        logger.Info($"{LogPrefix} Instantiating IHub");
                        // HubAdapter forwards calls to the static SentrySdk, so this hub reflects
                        // whatever SDK setup is active when it is used.
                        return Sentry.Extensibility.HubAdapter.Instance;
                    }
                    catch (Exception ex)
                    {
                        logger.Error(ex, $"{LogPrefix} Exception thrown instantiating IHub");
                        throw;
                    }
                    finally
                    {
                        logger.Info($"{LogPrefix} DONE Instantiating IHub");
                    }
                });

                // Resolves the registry set up by RegisterFeatureFlags, so this helper depends on
                // that call having run first.
                var flagRegistry = ioc.GetInstance<IReadOnlyFlagRegistry<string>>();
                var flag = flagRegistry.Get<Obrotro.ContentCollaboration.Libraries.FluentFlags.FeatureFlag>("reporting-registration");
                // Runs the flag's action now, during registration, rather than on a later
                // resolution.
                flag.Execute();

            }
            catch (Exception ex)
            {
                logger.Error(ex, $"{LogPrefix} Exception thrown registering reporting services");
                throw;
            }
            finally
            {
                logger.Info($"{LogPrefix} DONE registering reporting services");
            }
        }

        /// <summary>
        /// Registers the internal ShareFile client factory and exposes the same client through
        /// IShareFileClient; the client is configured from auth settings when first resolved.
        /// </summary>
        private void RegisterShareFileDataClient(SimpleIoc ioc, ILoggingService loggingService)
        {
            loggingService.Info($"{LogPrefix} registering ShareFile client");
            try
            {
                ioc.TryRegister<IInternalShareFileClient>(() =>
                {
                    try
                    {
                        loggingService.Info($"{LogPrefix} Instantiating internal sharefileclient");
                        var authSettings = ioc.GetInstance<ISettingsProvider>().AuthSettings;
                        // Starts from the library defaults and overrides only the fields below.
                        var config = global::ShareFile.Api.Client.Configuration.Default();
                        config.ToolName = "outlook";
                        config.ToolVersion = Globals.Version.ToString();
                        config.LogFullResponse = false;
                        config.LogPersonalInformation = false;
                        // Uses the culture of the thread that first resolves the client, not one
                        // fixed at registration.
                        config.SupportedCultures = new[] { Thread.CurrentThread.CurrentCulture };

                        // Creates the map when the defaults leave it null, so the entry below can
                        // always be set; an existing sf entry is replaced.
                        if (config.ClientCapabilities == null)
                        {
                            config.ClientCapabilities = new Dictionary<string, IEnumerable<ClientCapability>>();
                        }
                        config.ClientCapabilities["sf"] = new ClientCapability[] { ClientCapability.CReferenceDocuments, ClientCapability.CMetadataKeywords };

                        // A failure reading the saved proxy is logged and ignored, leaving the
                        // default proxy setting, so the client is still built.
                        try
                        {
                            config.ProxyConfiguration = new ProxyConfiguration().GetProxyFromSavedConfig();
                        }
                        catch (Exception ex)
                        {
                            loggingService.Error(ex, $"{LogPrefix} Error retrieving proxy config");
                        }


                        config.Logger = loggingService;
                        config.AlwaysPresentCredentials = true;

                        var baseUrl = "https://g." + (((OAuthResponseBase)authSettings.Token)?.ApplicationControlPlane ?? authSettings.PreconfiguredAppControlPlane ?? ShareFileControlPlanes.Values.Default.AppCP) + "/sf/v3";
                        return new ShareFileDataClient(baseUrl, config, ioc.GetInstance<IConnectionService>());
                    }
                    catch (Exception ex)
                    {
                        loggingService.Error(ex, $"{LogPrefix} Exception Instantiating internal sharefileclient");
                        throw;
                    }
                    finally
                    {
                        loggingService.Info($"{LogPrefix} DONE Instantiating internal sharefileclient");
                    }
                });

                // Returns the object the container gives for IInternalShareFileClient, so both
                // interfaces share its configuration and base URL.
                ioc.TryRegister<IShareFileClient>(() =>
                {
                    try
                    {
                        loggingService.Info($"{LogPrefix} Instantiating sharefileclient");
                        return ioc.GetInstance<IInternalShareFileClient>();
                    }
                    catch (Exception ex)
                    {
                        loggingService.Error(ex, $"{LogPrefix} Exception Instantiating sharefileclient");
                        throw;
                    }
                    finally
                    {
                        loggingService.Info($"{LogPrefix} DONE Instantiating sharefileclient");
                    }
                });


            }
            catch (Exception ex)
            {
                // Catches only errors raised while registering; errors inside the factories
                // surface later, at resolution.
                loggingService.Error(ex, $"{LogPrefix} exception registering ShareFile client");
                throw;
            }
            finally
            {
                loggingService.Info($"{LogPrefix} DONE registering ShareFile client");
            }
        }
    }
}
