using System;
using System.Threading.Tasks;

namespace Mitero.Helpers
{
    /// <summary>
    /// Represents an abstraction for getting current date and time.
    /// </summary>
    public interface IClock
    {
        /// <summary>
        /// Gets a <see cref="DateTimeOffset"/> that is set to the current date and time, expressed in the local time zone.
        /// </summary>
        /// <returns>
        /// An object whose value is the current local date and time.
        /// </returns>
        DateTimeOffset Now { get; }

        /// <summary>
        /// UTC Time
        /// </summary>
        DateTimeOffset UtcNow { get; }

        /// <summary>
        /// The current TimeZone for this clock
        /// </summary>
        TimeZoneInfo CurrentTimeZone { get; }

        /// <summary>
        /// Creates an awaitable object that represents the delay.
        /// </summary>
        /// <param name="delay">
        /// Time to delay
        /// </param>
        /// <returns>
        /// An awaitable object that represents the delay.
        /// </returns>
        Task Delay(TimeSpan delay);
    }
}
