namespace Mitero.Messages
{
    /// <summary>
    /// Event requesting that the current user be logged out.
    /// </summary>
    public class LogoutUserMessage
    {
        /// True when this was initiated by the user clicking the logout button / clicking logout in the drop down menu 
        public bool UserInitiated { get; set; }
    }
}
