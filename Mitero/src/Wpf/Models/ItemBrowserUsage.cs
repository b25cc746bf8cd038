/*
 * Purposes an item browser is opened for, one per value.
 */
namespace Mitero.Wpf.Models
{
    public enum ItemBrowserUsage
    {
        SendShare,
        RequestShare,
        EncryptedEmail,
        Workflow,
        SaveToFolder,
    }
}
