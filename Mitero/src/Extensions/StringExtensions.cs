using System;

namespace Mitero.Extensions
{
    public static class StringExtensions
    {
        /// <summary>
        /// Parses an enum member name (case ignored) or number. Throws for null or unknown text.
        /// </summary>
        public static T ParseEnum<T>(this string value) where T : struct
        {
            return (T)Enum.Parse(typeof(T), value, true);
        }

        /// <summary>
        /// The number, or null when the text is not an integer.
        /// </summary>
        public static int? TryParseInt(this string value)
        {
            return int.TryParse(value, out var result) ? result : (int?)null;
        }

        /// <summary>
        /// Appends a path to a URL with exactly one slash between them: "https://a.b/" + "sf/v3"
        /// and "https://a.b" + "/sf/v3" both give "https://a.b/sf/v3".
        /// </summary>
        public static string AddPath(this string url, string path)
        {
            if (string.IsNullOrEmpty(path))
            {
                return url;
            }

            return (url ?? string.Empty).TrimEnd('/') + "/" + path.TrimStart('/');
        }
    }
}
