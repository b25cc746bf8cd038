using System;

namespace Mitero.Auth.WebPop
{
    /// <summary>
    /// The user closed the web sign-in window without signing in.
    /// </summary>
    public class WebPopCanceledException : Exception
    {
        public WebPopCanceledException()
        { }
    }
}
