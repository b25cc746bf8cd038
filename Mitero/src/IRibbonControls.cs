/*
 * Exposes the add-in's ribbon and command bar controls as get-only properties, grouped by
 * placement: the Outlook explorer ribbon, the inspector ribbon, a context menu, and the explorer
 * command bar. The explorer and inspector share and encrypt groups list the same controls one for
 * one. Logic written for one window kind can therefore reach its twin by swapping the Explorer or
 * Inspector prefix.
 */
using AddinExpress.MSO;

namespace Mitero
{
    public interface IRibbonControls
    {
        #region Explorer Ribbon UI Accessors

        /// <summary>
        /// Options live only on the explorer side; the inspector has no options button.
        /// </summary>
        ADXRibbonButton ExplorerRibbonOptionsButton { get; }

        // Shared
        ADXRibbonGroup ExplorerRibbonShareGroup { get; }
        ADXRibbonButton ExplorerRibbonConvertButton { get; }
        ADXRibbonMenu ExplorerRibbonAttachMenu { get; }
        ADXRibbonSplitButton ExplorerRibbonFromDiskSplitButton { get; }
        ADXRibbonSplitButton ExplorerRibbonFromSfSplitButton { get; }
        ADXRibbonSplitButton ExplorerRibbonRequestSplitButton { get; }
        ADXRibbonButton ExplorerRibbonWorkflowButton { get; }
        ADXRibbonDialogBoxLauncher ExplorerRibbonShareOptionsDialogLauncher { get; }

        // Encrypted
        ADXRibbonGroup ExplorerRibbonEncryptGroup { get; }
        ADXRibbonSplitButton ExplorerRibbonEncryptSplitButton { get; }
        ADXRibbonButton ExplorerRibbonEncryptAdvancedButton { get; }
        ADXRibbonDialogBoxLauncher ExplorerRibbonEncryptDialogLauncher { get; }

        #endregion

        #region Inspector Ribbon UI Accessors

        // Shared
        ADXRibbonGroup InspectorRibbonShareGroup { get; }
        ADXRibbonMenu InspectorRibbonAttachMenu { get; }
        ADXRibbonButton InspectorRibbonConvertButton { get; }
        ADXRibbonSplitButton InspectorRibbonFromDiskSplitButton { get; }
        ADXRibbonSplitButton InspectorRibbonFromSfSplitButton { get; }
        ADXRibbonSplitButton InspectorRibbonRequestSplitButton { get; }
        ADXRibbonButton InspectorRibbonWorkflowButton { get; }
        ADXRibbonDialogBoxLauncher InspectorRibbonShareOptionsDialogLauncher { get; }

        // Encrypted
        ADXRibbonGroup InspectorRibbonEncryptGroup { get; }
        /// <summary>
        /// Each encrypt group pairs a split button with an advanced button and a dialog launcher.
        /// </summary>
        ADXRibbonSplitButton InspectorRibbonEncryptSplitButton { get; }
        ADXRibbonButton InspectorRibbonEncryptAdvancedButton { get; }
        ADXRibbonDialogBoxLauncher InspectorRibbonEncryptDialogLauncher { get; }

        #endregion

        #region Context Menu UI Accessors

        /// <summary>
        /// The single context-menu control exposed here.
        /// </summary>
        ADXRibbonButton ContextMenuSaveToSfButton { get; }

        #endregion

        #region Explorer Command Bar UI Accessors

        /// <summary>
        /// A command bar button, not a ribbon button, giving the explorer a second options control.
        /// </summary>
        ADXCommandBarButton ExplorerCommandBarOptionsButton { get; }

        #endregion

    }
}
