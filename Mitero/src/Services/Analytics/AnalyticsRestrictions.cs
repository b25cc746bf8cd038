/*
 * Reports whether the clock's current time zone has a standard offset of UTC, UTC+1 or UTC+2.
 */
using System;
using System.Collections.Immutable;
using Mitero.Helpers;

namespace Mitero.Services.Analytics;

public class AnalyticsRestrictions(IClock clock) : IAnalyticsRestrictions
{
    private static readonly TimeSpan UTC_PlusOne_Offset = new TimeSpan(1, 0, 0);
    private static readonly TimeSpan UTC_PlusTwo_Offset = new TimeSpan(2, 0, 0);

    private static readonly ImmutableHashSet<TimeSpan> RestrictedTimeZoneOffsets =
        ImmutableHashSet.ToImmutableHashSet(
            new[]
            {
                TimeZoneInfo.Utc.BaseUtcOffset,
                UTC_PlusOne_Offset,
                UTC_PlusTwo_Offset
            });

    public bool IsRestrictedTimeZone()
    {
        // BaseUtcOffset ignores daylight saving. A zone whose standard offset is +1 still matches
        // in summer, when it runs at +2, and a zone whose standard offset is +3 never matches.
        return RestrictedTimeZoneOffsets.Contains(clock.CurrentTimeZone.BaseUtcOffset);
    }
}
