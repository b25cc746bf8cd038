using System.Collections.Generic;
using System.Globalization;

namespace Mitero.Services
{
    /// <summary>
    /// Service to retrieve the current resource culture and its associated sub-culture.
    /// </summary>
    public interface ICultureService
    {
        /// <summary>
        /// The culture used to load resources, together with the cultures on offer, each paired
        /// with a string.
        /// </summary>
        CultureInfo CurrentResourceCulture { get; }
        IDictionary<CultureInfo, string> AvailableCultures { get; }
    }
}
