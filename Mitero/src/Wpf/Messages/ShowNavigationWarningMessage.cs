/*
 * Immutable message carrying an Action<bool> continuation, stored without a null check for a
 * handler to invoke.
 */
using System;

namespace Mitero.Wpf.Messages
{
    public class ShowNavigationWarningMessage
    {
        public ShowNavigationWarningMessage(Action<bool> continueNavigation)
        {
            ContinueNavigation = continueNavigation;
        }

        public Action<bool> ContinueNavigation { get; }
    }
}
