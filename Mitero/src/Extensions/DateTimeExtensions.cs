using System;

namespace Mitero.Extensions
{
    public static class DateTimeExtensions
    {
        /// <summary>
        /// Compares the day only, so a maximum date that lost its time of day or fractions of a
        /// second in storage still counts.
        /// </summary>
        public static bool IsMaxDate(this DateTime date) => date.Date == DateTime.MaxValue.Date;

        public static bool IsMinDate(this DateTime date) => date.Date == DateTime.MinValue.Date;
    }
}
