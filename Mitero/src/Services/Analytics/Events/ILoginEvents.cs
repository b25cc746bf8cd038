/*
 * Declares a login event built per login type, and a fixed logout event.
 */
using ShareFile.Pendo.Client.Models;

namespace Mitero.Services.Analytics.Events
{
    public interface ILoginEvents
    {
        TrackEvent LogIn(string loginType);
        TrackEvent LogOut { get; }
    }
}
