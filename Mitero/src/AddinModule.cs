/*
 * Outlook creates the module, which builds and wires every control and Outlook event in
 * InitializeComponent, but the service fields stay null until AddinStartupComplete fills them.
 * Handlers that can fire before then either check the fields for null or look services up through
 * ServiceLocator.Current on each call. Start-up runs in a fixed order: the container, service
 * registration, settings migration, message listeners, the window and ribbon services, and then
 * the lifecycle start. Long-running work such as attaching, requesting or logging in is started
 * and not awaited. Shutdown stops the lifecycle service and then the listeners.
 */
using System;
using System.Runtime.InteropServices;
using System.Windows.Threading;
using AddinExpress.MSO;
using AddinExpress.OL;
using GalaSoft.MvvmLight.Ioc;
using Mitero.Extensions;
using Mitero.Helpers;
using Mitero.Services;
using Mitero.Settings.Legacy;
using Mitero.Wpf.Dialogs.OptionsDialog;
using Outlook = Microsoft.Office.Interop.Outlook;

namespace Mitero
{
    /// <summary>
    /// The add-in module Outlook loads through Add-in Express: it owns the ribbon, context-menu and
    /// command-bar controls and Outlook's events, builds the services at start-up and hands every
    /// click and event to them.
    /// </summary>
    [ComVisible(true)]
    [ProgId("Mitero.AddinModule")]
    public partial class AddinModule : ADXAddinModule, IRibbonControls, IOutlookMessaging
    {
        /// <summary>
        /// Put at the start of this module's log lines, such as the start-up message in
        /// AddinModule_AddinStartupComplete.
        /// </summary>
        private const string LogPrefix = "[AddinModule]";

        /// <summary>
        /// Created and registered at start-up and unregistered at shutdown; null before start-up
        /// completes.
        /// </summary>
        private GlobalMessageListener messageListener;
        /// <summary>
        /// The Outlook event lambdas in InitializeComponent use ?. on these fields, so explorer and
        /// inspector events that arrive before start-up completes are dropped.
        /// </summary>
        private IExplorerService explorerService;
        private IInspectorService inspectorService;
        private IRibbonService ribbonService;
        /// <summary>
        /// Runs Startup and Shutdown; OptionsClicked reads its AddinIsEnabled to choose between
        /// logging in and showing the options.
        /// </summary>
        private ILifecycleService lifecycleService;

        static AddinModule()
        {
            // A static constructor runs before the first instance is built, so the resolver is in
            // place before InitializeComponent or any service loads other assemblies.
            AppDomain.CurrentDomain.AssemblyResolve += AssemblyBindingRedirects.ResolveAssembly;
        }

        public AddinModule()
        {
            // Builds the controls and wires their handlers; no service exists yet, so nothing here
            // may resolve one.
            InitializeComponent();
        }

        /// <summary>
        /// Null when the host is not an Outlook Application, which is why callers read it with ?.
        /// </summary>
        public Outlook.Application OutlookApp => HostApplication as Outlook.Application;

        public ADXOlFormsCollectionItem MessageHeaderFormRegionItemExplorer => messageHeaderFormRegionItemExplorer;
        public ADXOlFormsCollectionItem EncryptedEmailFormRegionItemExplorer => encryptedEmailFormRegionItemExplorer;

        #region IRibbonControls

        public ADXRibbonButton ExplorerRibbonOptionsButton => explorerRibbonOptionsButton;
        public ADXRibbonGroup ExplorerRibbonShareGroup => explorerRibbonShareGroup;
        public ADXRibbonButton ExplorerRibbonConvertButton => explorerRibbonConvertButton;
        public ADXRibbonMenu ExplorerRibbonAttachMenu => explorerRibbonAttachMenu;
        public ADXRibbonSplitButton ExplorerRibbonFromDiskSplitButton => explorerRibbonFromDiskSplitButton;
        public ADXRibbonSplitButton ExplorerRibbonFromSfSplitButton => explorerRibbonFromSfSplitButton;
        public ADXRibbonSplitButton ExplorerRibbonRequestSplitButton => explorerRibbonRequestSplitButton;
        public ADXRibbonButton ExplorerRibbonWorkflowButton => explorerRibbonWorkflowButton;
        public ADXRibbonDialogBoxLauncher ExplorerRibbonShareOptionsDialogLauncher => explorerRibbonShareOptionsDialogLauncher;
        public ADXRibbonGroup ExplorerRibbonEncryptGroup => explorerRibbonEncryptGroup;
        public ADXRibbonSplitButton ExplorerRibbonEncryptSplitButton => explorerRibbonEncryptSplitButton;
        public ADXRibbonButton ExplorerRibbonEncryptAdvancedButton => explorerRibbonEncryptAdvancedButton;
        public ADXRibbonDialogBoxLauncher ExplorerRibbonEncryptDialogLauncher => explorerRibbonEncryptDialogLauncher;

        public ADXRibbonGroup InspectorRibbonShareGroup => inspectorRibbonShareGroup;
        public ADXRibbonMenu InspectorRibbonAttachMenu => inspectorRibbonAttachMenu;
        public ADXRibbonButton InspectorRibbonConvertButton => inspectorRibbonConvertButton;
        public ADXRibbonSplitButton InspectorRibbonFromDiskSplitButton => inspectorRibbonFromDiskSplitButton;
        public ADXRibbonSplitButton InspectorRibbonFromSfSplitButton => inspectorRibbonFromSfSplitButton;
        public ADXRibbonSplitButton InspectorRibbonRequestSplitButton => inspectorRibbonRequestSplitButton;
        public ADXRibbonButton InspectorRibbonWorkflowButton => inspectorRibbonWorkflowButton;
        public ADXRibbonDialogBoxLauncher InspectorRibbonShareOptionsDialogLauncher => inspectorRibbonShareOptionsDialogLauncher;
        public ADXRibbonGroup InspectorRibbonEncryptGroup => inspectorRibbonEncryptGroup;
        public ADXRibbonSplitButton InspectorRibbonEncryptSplitButton => inspectorRibbonEncryptSplitButton;
        public ADXRibbonButton InspectorRibbonEncryptAdvancedButton => inspectorRibbonEncryptAdvancedButton;
        public ADXRibbonDialogBoxLauncher InspectorRibbonEncryptDialogLauncher => inspectorRibbonEncryptDialogLauncher;

        public ADXRibbonButton ContextMenuSaveToSfButton => contextMenuSaveToSfButton;

        public ADXCommandBarButton ExplorerCommandBarOptionsButton => explorerCommandBarOptionsButton;

        #endregion

        /// <summary>The "with options" entries of the split buttons' menus.</summary>
        public ADXRibbonButton ExplorerRibbonFromDiskWithOptionsButton => explorerRibbonFromDiskWithOptionsButton;
        public ADXRibbonButton ExplorerRibbonFromSfWithOptionsButton => explorerRibbonFromSfWithOptionsButton;
        public ADXRibbonButton ExplorerRibbonRequestWithOptionsButton => explorerRibbonRequestWithOptionsButton;
        public ADXRibbonButton InspectorRibbonFromDiskWithOptionsButton => inspectorRibbonFromDiskWithOptionsButton;
        public ADXRibbonButton InspectorRibbonFromSfWithOptionsButton => inspectorRibbonFromSfWithOptionsButton;
        public ADXRibbonButton InspectorRibbonRequestWithOptionsButton => inspectorRibbonRequestWithOptionsButton;

        /// <summary>Outlook's own Attach File command, taken over while the user may use the file box.</summary>
        public ADXRibbonCommand AttachFileCommand => attachFileCommand;

        /// <summary>
        /// Each access asks the locator again; nothing is cached in this class.
        /// </summary>
        private static IAttachmentService AttachmentService => ServiceLocator.Current.GetInstance<IAttachmentService>();

        private static IEncryptedEmailService EncryptedEmailService => ServiceLocator.Current.GetInstance<IEncryptedEmailService>();

        private static ILoggingService LoggingService => ServiceLocator.Current.GetInstance<ILoggingService>();

        /// <summary>
        /// Hooks ItemSend; MailService.SendWithoutEvents unhooks it around its own send.
        /// </summary>
        public void AddItemSendEventHandler()
        {
            // Removing first means repeated calls still leave exactly one subscription, since
            // removing a handler that is not attached does nothing.
            outlookEvents.ItemSend -= OutlookEvents_ItemSend;
            outlookEvents.ItemSend += OutlookEvents_ItemSend;
        }

        public void RemoveItemSendEventHandler()
        {
            outlookEvents.ItemSend -= OutlookEvents_ItemSend;
        }

        /// <summary>
        /// Runs on Outlook's thread once it has finished loading the add-in; the order of the steps
        /// below matters because each one relies on the ones before it.
        /// </summary>
        private void AddinModule_AddinStartupComplete(object sender, EventArgs e)
        {
            // Outlook's main thread: ContinueOnUIThread resumes here.
            UIContextAwaiter.Initialize(Dispatcher.CurrentDispatcher);

            // Services read ServiceLocator.Current and Messenger.Current in their constructors.
            Ioc.ServiceLocator = new SimpleIoc();
            // Replaced on every start-up, so any listener registered on an earlier messenger no
            // longer receives messages.
            Ioc.Messenger = new GalaSoft.MvvmLight.Messaging.Messenger();
            Ioc.ViewModelLocator = new ViewModelLocator();
            var ioc = Ioc.ServiceLocator;

            // Registration must come before any GetInstance call, including the LoggingService
            // lookup on the next line.
            new ServiceRegister().RegisterServices(ioc, new ViewModelProvider());
            // The version reads as empty when OutlookApp is null.
            LoggingService.Info($"{LogPrefix} Starting up in Outlook {OutlookApp?.Version}.");

            // The older add-in's settings file and config.cfg values come over before any service reads the settings.
            WorkspaceHelper.MigrateSettingsFile();
            var settingsProvider = ioc.GetInstance<ISettingsProvider>();
            // Takes the settings provider after registration and before any service that reads
            // settings is resolved.
            MigrationHelper.MigrateAll(settingsProvider, settingsProvider.OutlookSettings);

            // Registered before the services below are resolved and before Startup raises its
            // events.
            messageListener = new GlobalMessageListener(ioc, Ioc.Messenger);
            messageListener.RegisterMessageListeners();

            // Built now so that they are listening for the login and disable events Startup raises.
            explorerService = ioc.GetInstance<IExplorerService>();
            inspectorService = ioc.GetInstance<IInspectorService>();
            ribbonService = ioc.GetInstance<IRibbonService>();

            lifecycleService = ioc.GetInstance<ILifecycleService>();
            // Startup is not awaited: this handler returns while login and the rest of start-up
            // may still be running.
            lifecycleService.Startup().Forget();
        }

        private void AddinModule_AddinBeginShutdown(object sender, EventArgs e)
        {
            // The ?. calls let shutdown run even when start-up never completed and the fields are
            // still null.
            lifecycleService?.Shutdown();
            messageListener?.UnregisterMessageListeners();
        }

        /// <summary>
        /// Other implementations of IDelayedActionService are skipped by the type check, and a null
        /// locator skips the call.
        /// </summary>
        private void AddinModule_OnSendMessage(object sender, ADXSendMessageEventArgs e)
        {
            // Only the delayed actions post messages (ids 20000-29999); DelayedActionService ignores other ids.
            if (ServiceLocator.Current?.GetInstance<IDelayedActionService>() is DelayedActionService delayedActionService)
            {
                delayedActionService.HandleSendMessage(e.Message);
            }
        }

        private void OutlookEvents_ItemSend(object sender, ADXOlItemSendEventArgs e)
        {
            // A true result from PrepareItemForSend cancels the send; items that are not mail
            // reach it as null.
            e.Cancel = ServiceLocator.Current.GetInstance<IMailService>().PrepareItemForSend(e.Item as Outlook.MailItem);
        }

        private void OutlookEvents_ExplorerInlineResponse(object sender, object itemObject)
        {
            // The opened item is handled without waiting; a non-mail item is passed as null.
            explorerService?.HandleInlineResponseOpened(itemObject as Outlook.MailItem).Forget();
        }

        private void OutlookEvents_NewInspector(object sender, object inspectorObject)
        {
            // Returns early when the event comes before start-up or the object is not an
            // Inspector.
            var inspector = inspectorObject as Outlook.Inspector;
            if (inspectorService == null || inspector == null)
            {
                return;
            }

            if (!inspectorService.ShouldIgnoreNewInspector(inspector))
            {
                // Marking comes before handling, so the inspector is already flagged as new while
                // HandleNewInspector runs.
                inspectorService.MarkAsNewInspector(inspector);
                inspectorService.HandleNewInspector(inspector);
            }
        }

        private void AttachFileCommand_OnAction(object sender, IRibbonControl control, bool pressed, ADXCancelEventArgs e)
        {
            // The command fires in whichever window is active.
            var windowType = OutlookApp?.ActiveWindow() is Outlook.Inspector ? OutlookWindowType.Inspector : OutlookWindowType.Explorer;
            // Setting Cancel to true stops Outlook's own Attach File action.
            e.Cancel = AttachmentService.OverrideOutlookAttachFiles(windowType);
        }

        private void OptionsClicked()
        {
            // While the add-in is disabled the button reads "Log In".
            if (lifecycleService == null || !lifecycleService.AddinIsEnabled)
            {
                // Login runs without being awaited, and the options dialog is not shown in this
                // case.
                ServiceLocator.Current.GetInstance<ILoginService>().LogIn().Forget();
                return;
            }

            ServiceLocator.Current.GetInstance<IWindowManager>().Show<OptionsDialogHost>();
        }

        /// <summary>
        /// These helpers start the service call and return at once, so each click handler never
        /// waits on the file box or upload.
        /// </summary>
        private static void SelectLocalFiles(OutlookWindowType windowType, bool promptForOptions) =>
            AttachmentService.SelectLocalFilesAsync(windowType, promptForOptions).Forget();

        private static void SelectShareFileFiles(OutlookWindowType windowType, bool promptForOptions) =>
            AttachmentService.SelectShareFileFilesAsync(windowType, promptForOptions).Forget();

        private static void ShowShareOptions(OutlookWindowType windowType) =>
            AttachmentService.ShowShareOptionsDialogAsync(windowType).Forget();

        /// <summary>
        /// The context of the clicked context-menu control is passed on unchanged, so the service
        /// can find the attachments it applies to.
        /// </summary>
        private static void SaveAttachmentsToShareFile(object controlContext) =>
            AttachmentService.SaveAttachmentsToShareFileAsync(controlContext).Forget();

        private static void AddRequestShare(OutlookWindowType windowType, bool promptForOptions) =>
            ServiceLocator.Current.GetInstance<IRequestShareService>().AddRequestShareAsync(windowType, promptForOptions).Forget();

        /// <summary>
        /// Inspector and explorer clicks share this helper, and the window type tells the service
        /// which window to act on.
        /// </summary>
        private static void InitiateWorkflow(OutlookWindowType windowType) =>
            ServiceLocator.Current.GetInstance<IWorkflowService>().InitiateWorkflowAsync(windowType).Forget();
    }
}
