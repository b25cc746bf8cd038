/*
 * Names the analytics properties that callers set or remove on the analytics service, numbered one
 * through nine.
 */
using System;

namespace Mitero.Services.Analytics
{
    [Flags]
    public enum EventProperty
    {
        ManagementType = 1,
        AppCP = 2,
        ApiCP = 3,
        Subdomain = 4,
        Connection = 5,
        MenuType = 6,
        AppType = 7,
        PlanTrack = 8,
        PlanType = 9
    }
}
