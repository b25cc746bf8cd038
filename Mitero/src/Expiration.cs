/*
 * Expiry choices: Never is 0, then one day rising to one year.
 */
namespace Mitero
{
    public enum Expiration
    {
        Never,
        OneDay,
        ThreeDays,
        OneWeek,
        TwoWeeks,
        OneMonth,
        ThreeMonths,
        SixMonths,
        OneYear
    }
}
