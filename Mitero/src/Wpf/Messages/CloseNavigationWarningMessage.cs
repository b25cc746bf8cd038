/*
 * Immutable message carrying one flag, ContinueToNavigate, fixed at construction.
 */
namespace Mitero.Wpf.Messages
{
    public class CloseNavigationWarningMessage
    {
        public CloseNavigationWarningMessage(bool continueToNavigate)
        {
            ContinueToNavigate = continueToNavigate;
        }

        public bool ContinueToNavigate { get; }
    }
}
