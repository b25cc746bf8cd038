namespace Mitero.ShareInfo
{
    /// <summary>
    /// Stages run in declared order from Draft to Sent, so any comparison by order relies on that
    /// sequence.
    /// </summary>
    public enum ShareStatus
    {
        Draft,          // Doesn't exist in the cloud, email is in compose mode
        Sending,        // Files are still uploading, but email has been sent
        Uploaded,       // Files are complete, but link has not been replaced (only when using temporary files)
        LinkReplaced,   // Files has been replaced by link (only when using temporary files)
        Sent,           // Email has finished sending, everything should be finished in mail item at this point
    }
}
