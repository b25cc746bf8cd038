namespace Mitero.Messages
{
    /// <summary>
    /// Asks for the web sign-in window to be shown.
    /// </summary>
    public class StartWebPopMessage
    {
    }
}
