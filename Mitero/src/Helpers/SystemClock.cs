/*
 * Exposes the machine's current time, local time zone and Task.Delay through IClock.
 */
using System;
using System.Threading.Tasks;

namespace Mitero.Helpers
{
	public class SystemClock : IClock
	{
		/// <summary>
		/// Now carries the local offset, and UtcNow a zero offset.
		/// </summary>
		public DateTimeOffset Now => DateTimeOffset.Now;
		public DateTimeOffset UtcNow => DateTimeOffset.UtcNow;
		public TimeZoneInfo CurrentTimeZone => TimeZoneInfo.Local;

		/// <inheritdoc />
		public Task Delay(TimeSpan delay)
		{
			return Task.Delay(delay);
		}
	}
}
