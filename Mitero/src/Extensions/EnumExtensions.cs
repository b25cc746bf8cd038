using System;

namespace Mitero.Extensions
{
    public static class EnumExtensions
    {
        /// <summary>
        /// The member name (InfoLevel.NameAndEmail gives "NameAndEmail"), the text
        /// <see cref="StringExtensions.ParseEnum{T}"/> reads back.
        /// </summary>
        public static string ToEnumString<T>(this T value) where T : struct, Enum
        {
            return value.ToString();
        }
    }
}
