/*
 * Declares a device identifier string that can be read and written.
 */
namespace Mitero.Settings
{
    public interface IDeviceIdProvider
    {
        string DeviceId { get; set; }

    }
}
