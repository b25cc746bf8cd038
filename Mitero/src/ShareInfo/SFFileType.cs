/*
 * Kinds of file source: local, network, ShareFile or encrypted message.
 */
namespace Mitero.ShareInfo
{
    public enum SFFileType
    {
        Local,
        ShareFile,
        ShareFileV3,
        InternalNetwork,
        EncryptedEmailMessage
    }
}
