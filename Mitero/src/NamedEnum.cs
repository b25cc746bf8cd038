/*
 * Maps enum values to a display string, a primary service string and alternate service strings,
 * and filters file-expiration choices against account limits. NamedEnums builds two Expiration
 * tables that differ only in the Never entry: one labels it forever with primary string "forever",
 * the other labels it never with "never", and each accepts the other word as an alternate.
 * GetExpirationValue filters a table through IsWithinExpirationRange, which reads the account's
 * share or request day limit from the ISettingsProvider in ServiceLocator, so that locator must be
 * set first. FileExpiration converts between Expiration values, day counts and dates using 1, 3,
 * 7, 14, 30, 90, 183 and 365 days.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.InteropServices;

using Mitero.Extensions;
using Mitero.Localization;
using Mitero.Services;

namespace Mitero;

public static class NamedEnums
{
    public static readonly NamedEnum<Expiration> FileExpirationForever;
    public static readonly NamedEnum<Expiration> FileExpirationNever;

    /// <summary>
    /// Entries are added with Never first, then from shortest to longest, and that order matters:
    /// GetExpirationValue falls back to the final valid entry, and lookups return the first match.
    /// </summary>
    static NamedEnums()
    {
        var fileExpirationForever = new NamedEnum<Expiration>();
        fileExpirationForever.Add(Expiration.Never, Localized.ExpirationForever, "forever", "never");
        fileExpirationForever.Add(Expiration.OneDay, Localized.ExpirationOneDay, "one day", "a day");
        fileExpirationForever.Add(Expiration.ThreeDays, Localized.ExpirationThreeDays, "three days");
        fileExpirationForever.Add(Expiration.OneWeek, Localized.ExpirationOneWeek, "a week", "one week");
        fileExpirationForever.Add(Expiration.TwoWeeks, Localized.ExpirationTwoWeeks, "two weeks", "two weeks");
        fileExpirationForever.Add(Expiration.OneMonth, Localized.ExpirationOneMonth, "a month", "one month");
        fileExpirationForever.Add(Expiration.ThreeMonths, Localized.ExpirationThreeMonths, "three months");
        fileExpirationForever.Add(Expiration.SixMonths, Localized.ExpirationSixMonths, "six months");
        fileExpirationForever.Add(Expiration.OneYear, Localized.ExpirationOneYear, "a year", "one year");

        FileExpirationForever = fileExpirationForever;

        var fileExpirationNever = new NamedEnum<Expiration>();
        fileExpirationNever.Add(Expiration.Never, Localized.ExpirationNever, "never", "forever");
        fileExpirationNever.Add(Expiration.OneDay, Localized.ExpirationOneDay, "one day", "a day");
        fileExpirationNever.Add(Expiration.ThreeDays, Localized.ExpirationThreeDays, "three days");
        fileExpirationNever.Add(Expiration.OneWeek, Localized.ExpirationOneWeek, "a week", "one week");
        fileExpirationNever.Add(Expiration.TwoWeeks, Localized.ExpirationTwoWeeks, "two weeks", "two weeks");
        fileExpirationNever.Add(Expiration.OneMonth, Localized.ExpirationOneMonth, "a month", "one month");
        fileExpirationNever.Add(Expiration.ThreeMonths, Localized.ExpirationThreeMonths, "three months");
        fileExpirationNever.Add(Expiration.SixMonths, Localized.ExpirationSixMonths, "six months");
        fileExpirationNever.Add(Expiration.OneYear, Localized.ExpirationOneYear, "a year", "one year");

        FileExpirationNever = fileExpirationNever;
    }
}


[ComVisible(false)]
public class NamedEnum<T> : IEnumerable<NamedEnumValue<T>>
    where T : struct
{
    /// <summary>
    /// Entries in insertion order; duplicates are allowed, and every lookup returns the first
    /// match.
    /// </summary>
    private List<NamedEnumValue<T>> values;

    private Type enumType;

    public NamedEnum()
    {
        values = new List<NamedEnumValue<T>>();

        enumType = typeof(T);
        // The struct constraint still admits non-enum structs such as int, so the check happens
        // here and throws ArgumentException at construction.
        if (!enumType.IsEnum)
        {
            throw new System.ArgumentException("Type parameter to NamedEnum must be an enum.");
        }
    }

    /// <summary>
    /// Gets the ShareFile Name based on the Enum Value.
    /// </summary>
    /// <param name="value">Enum Value.</param>
    /// <returns>Internal representation of the enum value.</returns>
    public string this[T value]
    {
        // Throws ArgumentException naming the enum member when that value was never added.
        get { return GetInternalStringFromValue(value); }
    }

    /// <summary>
    /// Gets the Enum value from the ShareFile Name property.
    /// </summary>
    /// <param name="setting">The ShareFile Name.</param>
    /// <returns>Nullable enum value.</returns>
    public T? this[string setting]
    {
        // Returns null instead of throwing when no primary or alternate string matches; comparison
        // is case-sensitive, so "Never" does not match "never".
        get { return this.GetValueFromInternalString(setting); }
    }

    /// <summary>
    /// Maps a day count to an Expiration without using this instance's entries; -1 gives Never, the
    /// listed counts map to their matching duration, and 0, 2 or any unlisted count such as 45
    /// gives SixMonths.
    /// </summary>
    public Expiration GetExpirationByNumberValue(int value)
    {
        switch (value)
        {
            case -1:
                {
                    return Expiration.Never;
                }
            case 0:
                {
                    return Expiration.SixMonths;
                }
            case 1:
                {
                    return Expiration.OneDay;
                }
            case 2:
                {
                    // ShareFile doesn't have an option between one day and one week
                    return Expiration.SixMonths;
                }
            case 3:
                {
                    return Expiration.ThreeDays;
                }
            case 7:
                {
                    return Expiration.OneWeek;
                }
            case 14:
                {
                    return Expiration.TwoWeeks;
                }
            case 30:
                {
                    return Expiration.OneMonth;
                }
            case 90:
                {
                    return Expiration.ThreeMonths;
                }
            case 183:
                {
                    return Expiration.SixMonths;
                }
            case 365:
                {
                    return Expiration.OneYear;
                }
            default:
                {
                    return Expiration.SixMonths;
                }
        }
    }

    /// <summary>
    /// The params array may be empty, as with "three days"; NamedEnumValue turns a null array into
    /// an empty one.
    /// </summary>
    public void Add(T value, string displayName, string sfName, params string[] alternateSFNames)
    {
        this.values.Add(new NamedEnumValue<T>(value, displayName, sfName, alternateSFNames));
    }

    /// <summary>
    /// Builds a new Expiration table from the entries that pass the range check, matching each back
    /// by display string, so the original order is kept and two entries sharing a display string
    /// resolve to the first.
    /// </summary>
    public NamedEnum<Expiration> GetValidExpirations(bool request)
    {
        IEnumerable<string> validDisplayValues = GetValidExpirationDisplayValues(request);

        var validExpirations = new NamedEnum<Expiration>();

        foreach (string validEnumItem in validDisplayValues)
        {
            NamedEnumValue<Expiration>? match = values
                .Where((v) => v.DisplayString == validEnumItem)
                .Cast<NamedEnumValue<Expiration>>()
                .FirstOrDefault();

            if (match != null)
            {
                validExpirations.Add(match.Value, match.DisplayString, match.InternalString, match.AlternateInternalStrings.ToArray());
            }
        }

        return validExpirations;
    }

    private IEnumerable<string> GetValidExpirationDisplayValues(bool request)
    {
        IEnumerable<NamedEnumValue<T>> validValues = values
            .Select((v) => v);

        // The range check applies only when every stored value is an Expiration; for other enum
        // types nothing is filtered. An empty list passes All, but then there is nothing to
        // filter.
        if (this.values.All((v) => v.Value is Expiration))
        {
            validValues = validValues
                .Where((v) => this.IsWithinExpirationRange(v as NamedEnumValue<Expiration>, request));
        }

        return validValues
            .Select((v) => v.DisplayString);
    }

    /// <summary>
    /// Returns the entry for the requested expiration if the account limit allows it, otherwise the
    /// final allowed entry, which in the NamedEnums order is the longest duration within the limit.
    /// Example: with a 30-day limit and a request for ThreeMonths, the allowed entries run from
    /// OneDay to OneMonth, so OneMonth is returned. Null means no entry is allowed.
    /// </summary>
    public static NamedEnumValue<Expiration>? GetExpirationValue(Expiration expiration, NamedEnum<Expiration> expirationEnum, bool request = false)
    {
        // We first make sure that our Expiration option is a valid expiration
        var validExpirations = new List<NamedEnumValue<Expiration>>(expirationEnum.GetValidExpirations(request).ToList<NamedEnumValue<Expiration>>());

        // Then we see a near match is there
        var option = validExpirations
            .FirstOrDefault(i => i.Value.Equals(expiration));

        if (option != null)
        {
            return option;
        }

        // Give them lowest available option
        if (validExpirations.Count > 0)
        {
            return validExpirations.Last();
        }

        // We return null if the list is empty
        return null;
    }

    /// <summary>
    /// Gives the enum member name, such as "OneWeek", via ToString on the Expiration, not the
    /// display or service string; an empty string means no expiration is allowed.
    /// </summary>
    public static string GetExpirationValueString(Expiration expiration, NamedEnum<Expiration> expirationEnum, bool request)
    {
        var expirationValue = NamedEnum<T>.GetExpirationValue(expiration, expirationEnum, request);

        return expirationValue != null
            ? expirationValue.Value.ToString()
            : string.Empty;
    }

    #region IEnumerable<NamedEnumValue<T>> Members

    public IEnumerator<NamedEnumValue<T>> GetEnumerator()
    {
        return this.values.GetEnumerator();
    }

    #endregion

    #region IEnumerable Members

    System.Collections.IEnumerator System.Collections.IEnumerable.GetEnumerator()
    {
        return this.GetEnumerator();
    }

    #endregion

    private T? GetValueFromDisplayString(string displayString)
    {
        foreach (NamedEnumValue<T> namedValue in this.values)
        {
            if (namedValue.DisplayString == displayString)
            {
                return namedValue.Value;
            }
        }

        return null;
    }

    /// <summary>
    /// Checks each entry's primary string and then its alternates before moving on, so the earliest
    /// entry wins even if a later one has the string as its primary. In both NamedEnums tables,
    /// "forever" and "never" both resolve to Expiration.Never.
    /// </summary>
    private T? GetValueFromInternalString(string internalString)
    {
        foreach (NamedEnumValue<T> namedValue in this.values)
        {
            if (namedValue.InternalString == internalString)
            {
                return namedValue.Value;
            }

            foreach (string alternateInternalString in namedValue.AlternateInternalStrings)
            {
                if (alternateInternalString == internalString)
                {
                    return namedValue.Value;
                }
            }
        }

        return null;
    }

    private string GetInternalStringFromValue(T value)
    {
        foreach (NamedEnumValue<T> namedValue in this.values)
        {
            if (namedValue.Value.Equals(value))
            {
                return namedValue.InternalString;
            }
        }

        throw new System.ArgumentException(this.enumType.Name + "." + Enum.GetName(this.enumType, value) +
            " not found in NamedEnum.", "value");
    }

    private string GetDisplayStringFromValue(T value)
    {
        foreach (NamedEnumValue<T> namedValue in this.values)
        {
            if (namedValue.Value.Equals(value))
            {
                return namedValue.DisplayString;
            }
        }

        throw new System.ArgumentException(this.enumType.Name + "." + Enum.GetName(this.enumType, value) +
            " not found in NamedEnum.", "value");
    }

    /// <summary>
    /// Null entries and accounts without preferences count as within range; a missing day limit
    /// becomes -1, which means unlimited.
    /// </summary>
    private bool IsWithinExpirationRange(NamedEnumValue<Expiration> value, bool request)
    {
        // Resolved on every call, so Ioc.ServiceLocator must already hold an ISettingsProvider.
        var settingsProvider = ServiceLocator.Current.GetInstance<ISettingsProvider>();

        if (value == null || (object)settingsProvider.ShareFileSettings.Account.Preferences == null)
        {
            return true;
        }

        int maxExpirationInDays = request ? settingsProvider.ShareFileSettings.Account.Preferences.RequestIDMaxExpirationDays.GetValueOrDefault(-1) : settingsProvider.ShareFileSettings.Account.Preferences.ShareIDMaxExpirationDays.GetValueOrDefault(-1);

        if (maxExpirationInDays == -1)
        {
            return true;
        }

        DateTime now = DateTime.Now;

        DateTime maxExpirationDate = now.AddDays(Convert.ToDouble(maxExpirationInDays));

        DateTime expireDate = FileExpiration.GetExpirationDate(value.Value, now);

        // Compares calendar dates only, so an entry whose day count equals the limit passes: a
        // limit of 14 keeps TwoWeeks (now+14 against now+14) but drops OneMonth. Never maps to
        // DateTime.MaxValue, so any limit short of that date drops it.
        return (expireDate.Date <= maxExpirationDate.Date);
    }
}

public static class FileExpiration
{
    /// <summary>
    /// Uses the local time from DateTime.Now as the starting point.
    /// </summary>
    public static DateTime GetExpirationDate(Expiration exp)
    {
        DateTime now = DateTime.Now;

        return FileExpiration.GetExpirationDate(exp, now);
    }

    /// <summary>
    /// Never gives DateTime.MaxValue as a far-future sentinel, which GetExpirationDays turns back
    /// into -1; any unlisted value falls back to 183 days, the same as SixMonths.
    /// </summary>
    public static DateTime GetExpirationDate(Expiration exp, DateTime dateTime)
    {
        DateTime date;

        switch (exp)
        {
            case Expiration.Never:
                {
                    date = DateTime.MaxValue;
                }

                break;
            case Expiration.OneYear:
                {
                    date = dateTime.AddDays(365);
                }

                break;
            case Expiration.SixMonths:
                {
                    date = dateTime.AddDays(183);
                }

                break;
            case Expiration.OneMonth:
                {
                    date = dateTime.AddDays(30);
                }

                break;
            case Expiration.ThreeMonths:
                {
                    date = dateTime.AddDays(90);
                }

                break;
            case Expiration.TwoWeeks:
                {
                    date = dateTime.AddDays(14);
                }

                break;
            case Expiration.OneWeek:
                {
                    date = dateTime.AddDays(7);
                }

                break;
            case Expiration.ThreeDays:
                {
                    date = dateTime.AddDays(3);
                }

                break;
            case Expiration.OneDay:
                {
                    date = dateTime.AddDays(1);
                }

                break;
            default:
                {
                    date = dateTime.AddDays(183);
                }

                break;
        }

        return date;
    }

    /// <summary>
    /// Calculated expiration days from the DateTime object.
    /// </summary>
    /// <param name="expirationDate">Current expiration date.</param>
    /// <returns>The number of days till expiration.</returns>
    /// <remarks>
    /// We count 183 days as 6 months. This may be a little confusing as you
    /// would assume 182 is the middle of the year (365/2).
    /// </remarks>
    public static int GetExpirationDays(DateTime expirationDate)
    {
        // Handle exceptional cases.
        if (expirationDate.IsMaxDate() || expirationDate.IsMinDate())
        {
            // -1 is the sentinel that GetExpirationByDates maps to Never, so both MaxValue and
            // MinValue come back as Never.
            return -1;
        }

        // Length of time in days from now until the expiration date.
        return (int)Math.Round((expirationDate - DateTime.Now).TotalDays);
    }

    /// <summary>
    /// Convert exiration days to the Expiration enum.
    /// </summary>
    /// <param name="expirationDays">The number of days till expiration.</param>
    /// <returns>An expiration enum that represents these expiration days.</returns>
    public static Expiration GetExpirationByDates(int expirationDays)
    {
        // Negative counts, including the -1 sentinel, mean Never. Each later branch picks the
        // shortest bucket whose upper bound covers the count, so 0 and 1 give OneDay, 100 gives
        // SixMonths, and anything past 365 gives Never.
        if (expirationDays < 0)
        {
            return Expiration.Never;
        }

        if (expirationDays <= 1)
        {
            return Expiration.OneDay;
        }
        else if (expirationDays <= 3)
        {
            return Expiration.ThreeDays;
        }
        else if (expirationDays <= 7)
        {
            return Expiration.OneWeek;
        }
        else if (expirationDays <= 14)
        {
            return Expiration.TwoWeeks;
        }
        else if (expirationDays <= 30)
        {
            return Expiration.OneMonth;
        }
        else if (expirationDays <= 90)
        {
            return Expiration.ThreeMonths;
        }
        else if (expirationDays <= 183)
        {
            return Expiration.SixMonths;
        }
        else if (expirationDays <= 365)
        {
            return Expiration.OneYear;
        }
        else
        {
            return Expiration.Never;
        }
    }

    /// <summary>
    /// Chains the two steps: a date 10.4 days away rounds to 10 and lands in TwoWeeks, while
    /// DateTime.MaxValue gives -1 and so Never.
    /// </summary>
    public static Expiration GetExpirationFromDateTime(DateTime expirationDate)
    {
        int expirationDays = GetExpirationDays(expirationDate);

        return GetExpirationByDates(expirationDays);
    }
}

[ComVisible(false)]
public class NamedEnumValue<T> where T : struct
{
    public T Value { get; private set; }

    public string DisplayString { get; private set; }

    public string InternalString { get; private set; }

    public IEnumerable<string> AlternateInternalStrings { get; private set; }

    /// <summary>
    /// Null display or service names become empty strings and a null alternates array becomes
    /// empty; the setters are private, so these properties never hold null.
    /// </summary>
    public NamedEnumValue(T value, string display, string sfName, string[] alternateSfNames)
    {
        this.Value = value;
        this.DisplayString = display ?? string.Empty;
        this.InternalString = sfName ?? string.Empty;
        this.AlternateInternalStrings = alternateSfNames ?? new string[] { };
    }
}
