using AddinExpress.MSO;
using AddinExpress.OL;

namespace Mitero
{
    public partial class AddinModule
    {
        // Explorer ribbon (the main window and its inline responses).
        private ADXRibbonGroup explorerRibbonShareGroup;
        private ADXRibbonMenu explorerRibbonAttachMenu;
        private ADXRibbonSplitButton explorerRibbonFromDiskSplitButton;
        private ADXRibbonButton explorerRibbonFromDiskWithOptionsButton;
        private ADXRibbonSplitButton explorerRibbonFromSfSplitButton;
        private ADXRibbonButton explorerRibbonFromSfWithOptionsButton;
        private ADXRibbonButton explorerRibbonConvertButton;
        private ADXRibbonSplitButton explorerRibbonRequestSplitButton;
        private ADXRibbonButton explorerRibbonRequestWithOptionsButton;
        private ADXRibbonButton explorerRibbonWorkflowButton;
        private ADXRibbonDialogBoxLauncher explorerRibbonShareOptionsDialogLauncher;
        private ADXRibbonButton explorerRibbonOptionsButton;
        private ADXRibbonGroup explorerRibbonEncryptGroup;
        private ADXRibbonSplitButton explorerRibbonEncryptSplitButton;
        private ADXRibbonButton explorerRibbonEncryptAdvancedButton;
        private ADXRibbonDialogBoxLauncher explorerRibbonEncryptDialogLauncher;

        // Inspector ribbon (a mail in its own window).
        private ADXRibbonGroup inspectorRibbonShareGroup;
        private ADXRibbonMenu inspectorRibbonAttachMenu;
        private ADXRibbonSplitButton inspectorRibbonFromDiskSplitButton;
        private ADXRibbonButton inspectorRibbonFromDiskWithOptionsButton;
        private ADXRibbonSplitButton inspectorRibbonFromSfSplitButton;
        private ADXRibbonButton inspectorRibbonFromSfWithOptionsButton;
        private ADXRibbonButton inspectorRibbonConvertButton;
        private ADXRibbonSplitButton inspectorRibbonRequestSplitButton;
        private ADXRibbonButton inspectorRibbonRequestWithOptionsButton;
        private ADXRibbonButton inspectorRibbonWorkflowButton;
        private ADXRibbonDialogBoxLauncher inspectorRibbonShareOptionsDialogLauncher;
        private ADXRibbonGroup inspectorRibbonEncryptGroup;
        private ADXRibbonSplitButton inspectorRibbonEncryptSplitButton;
        private ADXRibbonButton inspectorRibbonEncryptAdvancedButton;
        private ADXRibbonDialogBoxLauncher inspectorRibbonEncryptDialogLauncher;

        // Attachment context menu, Outlook's own Attach File command, the explorer command bar.
        private ADXRibbonButton contextMenuSaveToSfButton;
        private ADXRibbonCommand attachFileCommand;
        private ADXCommandBarButton explorerCommandBarOptionsButton;

        private ADXOutlookAppEvents outlookEvents;
        private ADXOlFormsCollectionItem messageHeaderFormRegionItemExplorer;
        private ADXOlFormsCollectionItem encryptedEmailFormRegionItemExplorer;

        private void InitializeComponent()
        {
            explorerRibbonFromDiskWithOptionsButton = new ADXRibbonButton { Id = "adxExplorerFromDiskWithOptions", Caption = "Attach files with options..." };
            explorerRibbonFromDiskSplitButton = new ADXRibbonSplitButton { Id = "adxExplorerFromDisk", Caption = "Attach files from this computer" };
            explorerRibbonFromDiskSplitButton.Controls.Add(explorerRibbonFromDiskWithOptionsButton);
            explorerRibbonFromSfWithOptionsButton = new ADXRibbonButton { Id = "adxExplorerFromSfWithOptions", Caption = "Attach cloud files with options..." };
            explorerRibbonFromSfSplitButton = new ADXRibbonSplitButton { Id = "adxExplorerFromSf", Caption = "Attach files from the cloud" };
            explorerRibbonFromSfSplitButton.Controls.Add(explorerRibbonFromSfWithOptionsButton);
            explorerRibbonConvertButton = new ADXRibbonButton { Id = "adxExplorerConvert", Caption = "Convert attachments to links" };
            explorerRibbonAttachMenu = new ADXRibbonMenu { Id = "adxExplorerAttach", Caption = "Attach Files", Size = ADXRibbonXControlSize.adxRibbonXControlSizeLarge };
            explorerRibbonAttachMenu.Controls.Add(explorerRibbonFromDiskSplitButton);
            explorerRibbonAttachMenu.Controls.Add(explorerRibbonFromSfSplitButton);
            explorerRibbonAttachMenu.Controls.Add(explorerRibbonConvertButton);
            explorerRibbonRequestWithOptionsButton = new ADXRibbonButton { Id = "adxExplorerRequestWithOptions", Caption = "Request files with options..." };
            explorerRibbonRequestSplitButton = new ADXRibbonSplitButton { Id = "adxExplorerRequest", Caption = "Request Files", Size = ADXRibbonXControlSize.adxRibbonXControlSizeLarge };
            explorerRibbonRequestSplitButton.Controls.Add(explorerRibbonRequestWithOptionsButton);
            explorerRibbonWorkflowButton = new ADXRibbonButton { Id = "adxExplorerWorkflow", Caption = "Request Approval", Size = ADXRibbonXControlSize.adxRibbonXControlSizeLarge };
            explorerRibbonShareOptionsDialogLauncher = new ADXRibbonDialogBoxLauncher { Id = "adxExplorerShareOptions" };
            explorerRibbonOptionsButton = new ADXRibbonButton { Id = "adxExplorerOptions", Caption = "Options", Size = ADXRibbonXControlSize.adxRibbonXControlSizeLarge };
            explorerRibbonShareGroup = new ADXRibbonGroup { Id = "adxExplorerShareGroup", Caption = "Mitero" };
            explorerRibbonShareGroup.Controls.Add(explorerRibbonAttachMenu);
            explorerRibbonShareGroup.Controls.Add(explorerRibbonRequestSplitButton);
            explorerRibbonShareGroup.Controls.Add(explorerRibbonWorkflowButton);
            explorerRibbonShareGroup.Controls.Add(explorerRibbonOptionsButton);
            explorerRibbonShareGroup.Controls.Add(explorerRibbonShareOptionsDialogLauncher);

            explorerRibbonEncryptAdvancedButton = new ADXRibbonButton { Id = "adxExplorerEncryptAdvanced", Caption = "Encrypt with options..." };
            explorerRibbonEncryptSplitButton = new ADXRibbonSplitButton { Id = "adxExplorerEncrypt", Caption = "Encryption Off", Size = ADXRibbonXControlSize.adxRibbonXControlSizeLarge };
            explorerRibbonEncryptSplitButton.Controls.Add(explorerRibbonEncryptAdvancedButton);
            explorerRibbonEncryptDialogLauncher = new ADXRibbonDialogBoxLauncher { Id = "adxExplorerEncryptOptions" };
            explorerRibbonEncryptGroup = new ADXRibbonGroup { Id = "adxExplorerEncryptGroup", Caption = "Encrypted Email" };
            explorerRibbonEncryptGroup.Controls.Add(explorerRibbonEncryptSplitButton);
            explorerRibbonEncryptGroup.Controls.Add(explorerRibbonEncryptDialogLauncher);

            inspectorRibbonFromDiskWithOptionsButton = new ADXRibbonButton { Id = "adxInspectorFromDiskWithOptions", Caption = "Attach files with options..." };
            inspectorRibbonFromDiskSplitButton = new ADXRibbonSplitButton { Id = "adxInspectorFromDisk", Caption = "Attach files from this computer" };
            inspectorRibbonFromDiskSplitButton.Controls.Add(inspectorRibbonFromDiskWithOptionsButton);
            inspectorRibbonFromSfWithOptionsButton = new ADXRibbonButton { Id = "adxInspectorFromSfWithOptions", Caption = "Attach cloud files with options..." };
            inspectorRibbonFromSfSplitButton = new ADXRibbonSplitButton { Id = "adxInspectorFromSf", Caption = "Attach files from the cloud" };
            inspectorRibbonFromSfSplitButton.Controls.Add(inspectorRibbonFromSfWithOptionsButton);
            inspectorRibbonConvertButton = new ADXRibbonButton { Id = "adxInspectorConvert", Caption = "Convert attachments to links" };
            inspectorRibbonAttachMenu = new ADXRibbonMenu { Id = "adxInspectorAttach", Caption = "Attach Files", Size = ADXRibbonXControlSize.adxRibbonXControlSizeLarge };
            inspectorRibbonAttachMenu.Controls.Add(inspectorRibbonFromDiskSplitButton);
            inspectorRibbonAttachMenu.Controls.Add(inspectorRibbonFromSfSplitButton);
            inspectorRibbonAttachMenu.Controls.Add(inspectorRibbonConvertButton);
            inspectorRibbonRequestWithOptionsButton = new ADXRibbonButton { Id = "adxInspectorRequestWithOptions", Caption = "Request files with options..." };
            inspectorRibbonRequestSplitButton = new ADXRibbonSplitButton { Id = "adxInspectorRequest", Caption = "Request Files", Size = ADXRibbonXControlSize.adxRibbonXControlSizeLarge };
            inspectorRibbonRequestSplitButton.Controls.Add(inspectorRibbonRequestWithOptionsButton);
            inspectorRibbonWorkflowButton = new ADXRibbonButton { Id = "adxInspectorWorkflow", Caption = "Request Approval", Size = ADXRibbonXControlSize.adxRibbonXControlSizeLarge };
            inspectorRibbonShareOptionsDialogLauncher = new ADXRibbonDialogBoxLauncher { Id = "adxInspectorShareOptions" };
            inspectorRibbonShareGroup = new ADXRibbonGroup { Id = "adxInspectorShareGroup", Caption = "Mitero" };
            inspectorRibbonShareGroup.Controls.Add(inspectorRibbonAttachMenu);
            inspectorRibbonShareGroup.Controls.Add(inspectorRibbonRequestSplitButton);
            inspectorRibbonShareGroup.Controls.Add(inspectorRibbonWorkflowButton);
            inspectorRibbonShareGroup.Controls.Add(inspectorRibbonShareOptionsDialogLauncher);

            inspectorRibbonEncryptAdvancedButton = new ADXRibbonButton { Id = "adxInspectorEncryptAdvanced", Caption = "Encrypt with options..." };
            inspectorRibbonEncryptSplitButton = new ADXRibbonSplitButton { Id = "adxInspectorEncrypt", Caption = "Encryption Off", Size = ADXRibbonXControlSize.adxRibbonXControlSizeLarge };
            inspectorRibbonEncryptSplitButton.Controls.Add(inspectorRibbonEncryptAdvancedButton);
            inspectorRibbonEncryptDialogLauncher = new ADXRibbonDialogBoxLauncher { Id = "adxInspectorEncryptOptions" };
            inspectorRibbonEncryptGroup = new ADXRibbonGroup { Id = "adxInspectorEncryptGroup", Caption = "Encrypted Email" };
            inspectorRibbonEncryptGroup.Controls.Add(inspectorRibbonEncryptSplitButton);
            inspectorRibbonEncryptGroup.Controls.Add(inspectorRibbonEncryptDialogLauncher);

            contextMenuSaveToSfButton = new ADXRibbonButton { Id = "adxContextMenuSaveToSf", Caption = "Save to the cloud" };
            attachFileCommand = new ADXRibbonCommand { IdMso = "AttachFile" };
            explorerCommandBarOptionsButton = new ADXCommandBarButton { Caption = "Options" };

            messageHeaderFormRegionItemExplorer = new ADXOlFormsCollectionItem
            {
                FormClassName = typeof(Wpf.Dialogs.MessageHeader.MessageHeaderFormRegionHost).FullName
            };
            encryptedEmailFormRegionItemExplorer = new ADXOlFormsCollectionItem
            {
                FormClassName = typeof(Wpf.Dialogs.EncryptedEmail.EncryptedEmailFormRegionHost).FullName
            };

            outlookEvents = new ADXOutlookAppEvents(this);

            // Clicks: W is the window the control sits in.
            explorerRibbonFromDiskSplitButton.OnClick += (s, c, p) => SelectLocalFiles(OutlookWindowType.Explorer, false);
            explorerRibbonFromDiskWithOptionsButton.OnClick += (s, c, p) => SelectLocalFiles(OutlookWindowType.Explorer, true);
            explorerRibbonFromSfSplitButton.OnClick += (s, c, p) => SelectShareFileFiles(OutlookWindowType.Explorer, false);
            explorerRibbonFromSfWithOptionsButton.OnClick += (s, c, p) => SelectShareFileFiles(OutlookWindowType.Explorer, true);
            explorerRibbonConvertButton.OnClick += (s, c, p) => explorerService.ConvertAttachments();
            explorerRibbonRequestSplitButton.OnClick += (s, c, p) => AddRequestShare(OutlookWindowType.Explorer, false);
            explorerRibbonRequestWithOptionsButton.OnClick += (s, c, p) => AddRequestShare(OutlookWindowType.Explorer, true);
            explorerRibbonWorkflowButton.OnClick += (s, c, p) => InitiateWorkflow(OutlookWindowType.Explorer);
            explorerRibbonShareOptionsDialogLauncher.OnClick += (s, c, p) => ShowShareOptions(OutlookWindowType.Explorer);
            explorerRibbonOptionsButton.OnClick += (s, c, p) => OptionsClicked();
            explorerRibbonEncryptSplitButton.OnClick += (s, c, p) => EncryptedEmailService.ToggleEncryptedEmail(OutlookWindowType.Explorer, p);
            explorerRibbonEncryptAdvancedButton.OnClick += (s, c, p) => EncryptedEmailService.ToggleEncryptedEmail(OutlookWindowType.Explorer, true, promptForOptions: true);
            explorerRibbonEncryptDialogLauncher.OnClick += (s, c, p) => EncryptedEmailService.ShowOptionsDialog(OutlookWindowType.Explorer);

            inspectorRibbonFromDiskSplitButton.OnClick += (s, c, p) => SelectLocalFiles(OutlookWindowType.Inspector, false);
            inspectorRibbonFromDiskWithOptionsButton.OnClick += (s, c, p) => SelectLocalFiles(OutlookWindowType.Inspector, true);
            inspectorRibbonFromSfSplitButton.OnClick += (s, c, p) => SelectShareFileFiles(OutlookWindowType.Inspector, false);
            inspectorRibbonFromSfWithOptionsButton.OnClick += (s, c, p) => SelectShareFileFiles(OutlookWindowType.Inspector, true);
            inspectorRibbonConvertButton.OnClick += (s, c, p) => inspectorService.ConvertAttachments();
            inspectorRibbonRequestSplitButton.OnClick += (s, c, p) => AddRequestShare(OutlookWindowType.Inspector, false);
            inspectorRibbonRequestWithOptionsButton.OnClick += (s, c, p) => AddRequestShare(OutlookWindowType.Inspector, true);
            inspectorRibbonWorkflowButton.OnClick += (s, c, p) => InitiateWorkflow(OutlookWindowType.Inspector);
            inspectorRibbonShareOptionsDialogLauncher.OnClick += (s, c, p) => ShowShareOptions(OutlookWindowType.Inspector);
            inspectorRibbonEncryptSplitButton.OnClick += (s, c, p) => EncryptedEmailService.ToggleEncryptedEmail(OutlookWindowType.Inspector, p);
            inspectorRibbonEncryptAdvancedButton.OnClick += (s, c, p) => EncryptedEmailService.ToggleEncryptedEmail(OutlookWindowType.Inspector, true, promptForOptions: true);
            inspectorRibbonEncryptDialogLauncher.OnClick += (s, c, p) => EncryptedEmailService.ShowOptionsDialog(OutlookWindowType.Inspector);

            contextMenuSaveToSfButton.OnClick += (s, c, p) => SaveAttachmentsToShareFile(c.Context);
            attachFileCommand.OnAction += AttachFileCommand_OnAction;
            explorerCommandBarOptionsButton.Click += s => OptionsClicked();

            outlookEvents.ItemSend += OutlookEvents_ItemSend;
            outlookEvents.ExplorerSelectionChange += (s, explorer) => explorerService?.HandleExplorerSelectionChanged();
            outlookEvents.NewExplorer += (s, explorer) => explorerService?.HandleExplorerOpen();
            outlookEvents.ExplorerClose += (s, explorer) => explorerService?.HandleExplorerClose();
            outlookEvents.ExplorerInlineResponse += OutlookEvents_ExplorerInlineResponse;
            outlookEvents.ExplorerInlineResponseClose += (s, explorer) => explorerService?.HandleInlineResponseClosed();
            outlookEvents.NewInspector += OutlookEvents_NewInspector;
            outlookEvents.InspectorActivate += (s, inspector) => inspectorService?.HandleInspectorActivate(inspector as Microsoft.Office.Interop.Outlook.Inspector);
            outlookEvents.InspectorDeactivate += (s, inspector) => inspectorService?.HandleInspectorDeactivate(inspector as Microsoft.Office.Interop.Outlook.Inspector);
            outlookEvents.InspectorClose += (s, inspector) => inspectorService?.HandleInspectorClose(inspector as Microsoft.Office.Interop.Outlook.Inspector);

            AddinStartupComplete += AddinModule_AddinStartupComplete;
            AddinBeginShutdown += AddinModule_AddinBeginShutdown;
            OnSendMessage += AddinModule_OnSendMessage;
        }
    }
}
