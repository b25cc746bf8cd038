/*
 * Factory contract whose Get returns an encrypted email control.
 */
namespace Mitero.Wpf.Controls.EncryptedEmail
{
    public interface IEncryptedEmailViewFactory
    {
        EncryptedEmailControlBase Get();
    }
}
