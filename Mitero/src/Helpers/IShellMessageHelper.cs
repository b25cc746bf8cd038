namespace Mitero.Helpers
{
    /// <summary>
    /// Lets other code see that an attachment add is already under way, so it does not start a
    /// second one.
    /// </summary>
    public interface IShellMessageHelper
    {
        /// <summary>
        /// true when AddAttachment process is dispatched
        /// </summary>
        bool ShellMessageExists { get; }
    }
}
