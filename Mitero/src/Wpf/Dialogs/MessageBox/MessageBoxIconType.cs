/*
 * Icon choices for a message box, including no icon.
 */
namespace Mitero.Wpf.Dialogs.MessageBox
{
    public enum MessageBoxIconType
    {
        None,
        WarningOrange,
        WarningGray,
        WarningRed,
        ShareFile
    }
}
