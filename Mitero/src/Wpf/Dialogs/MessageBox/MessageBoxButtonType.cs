/*
 * Button sets a message box can show, one per value.
 */
namespace Mitero.Wpf.Dialogs.MessageBox
{
    public enum MessageBoxButtonType
    {
        OkOnly,
        OkCancel,
        YesNo,
        SaveCancel,
        MessageOptions,
        RetryCancel,
        RevokeCancel
    }
}
