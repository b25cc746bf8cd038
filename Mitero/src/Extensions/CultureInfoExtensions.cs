using System.Globalization;
using Mitero.Localization;

namespace Mitero.Extensions
{
    public static class CultureInfoExtensions
    {
        /// <summary>
        /// The localized string for the key in this culture, falling back along the parent cultures
        /// to the neutral resources.
        /// </summary>
        public static string GetLocalizedResource(this CultureInfo culture, string key)
        {
            return Localized.ResourceManager.GetString(key, culture);
        }

        /// <summary>
        /// True when the culture is the other culture or one of its children (en-GB for en), so
        /// both are served by the same resources. The invariant culture is nobody's parent here.
        /// </summary>
        public static bool IsEquivalentTo(this CultureInfo culture, CultureInfo other)
        {
            if (culture == null || other == null)
            {
                return false;
            }

            for (var current = culture; !Equals(current, CultureInfo.InvariantCulture); current = current.Parent)
            {
                if (Equals(current, other))
                {
                    return true;
                }
            }

            return Equals(culture, other);
        }
    }
}
