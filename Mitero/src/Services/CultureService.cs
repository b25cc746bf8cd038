/*
 * Lists the UI languages that have localized resources, as a dictionary from culture to display
 * text. It is built on the first read of AvailableCultures and then reused. The current resource
 * culture comes first, labelled through the default-culture format, followed by the other cultures
 * sorted by display name.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using Mitero.Extensions;
using Mitero.Localization;

namespace Mitero.Services
{
    public class CultureService : ICultureService
    {
        private const string LogPrefix = "[CultureService]";
        
        private readonly Lazy<IDictionary<CultureInfo, string>> lazyAvailableCultures;
        public IDictionary<CultureInfo, string> AvailableCultures => lazyAvailableCultures.Value;

        /// <summary>
        /// Taken from the identifier stored in the loaded resources, not from the thread's culture.
        /// </summary>
        public CultureInfo CurrentResourceCulture { get; } = CultureInfo.GetCultureInfo(Localized._CultureIdentifier);

        public CultureService(ILoggingService loggingService)
        {
            lazyAvailableCultures = new Lazy<IDictionary<CultureInfo, string>>(PopulateAvailableCultureDictionary);
            loggingService.Info($"{LogPrefix} CurrentResourceCulture={CurrentResourceCulture.Name}");
        }

        private IDictionary<CultureInfo, string> PopulateAvailableCultureDictionary()
        {
            List<CultureInfo> cultures = new List<CultureInfo>();
            foreach (var culture in CultureInfo.GetCultures(CultureTypes.AllCultures))
            {
                // exclude all children of current culture
                // (youre culture will still appear as a child if its the default fallback culture)
                if (!culture.IsEquivalentTo(CurrentResourceCulture))
                {
                    // get resources for the specified culture only without fallbacks
                    // otherwise we would fallback to the parent culture if its not defined
                    var resourceSet = Localized.ResourceManager.GetResourceSet(culture, true, false);
                    if (resourceSet != null)
                    {
                        // Records the culture named inside the resource set, which need not be the
                        // culture that was queried, so duplicates can occur and are removed below.
                        var populatedCulture = CultureInfo.GetCultureInfo(resourceSet.GetString("_CultureIdentifier"));
                        cultures.Add(populatedCulture);
                    }
                }
            }

            var availableCultures = new Dictionary<CultureInfo, string>
            {
                { CurrentResourceCulture, string.Format(Localized.DefaultCultureFormat, CurrentResourceCulture.DisplayName) }
            };

            cultures = cultures.Distinct().ToList();
            // Sorted with the current resource culture's comparison rules so the order follows
            // that language.
            cultures.Sort((x, y) => CurrentResourceCulture.CompareInfo.Compare(x.DisplayName, y.DisplayName));
            foreach (var culture in cultures)
            {
                // Skips a culture equal to the default entry already added first.
                if (!availableCultures.ContainsKey(culture))
                {
                    availableCultures.Add(culture, culture.DisplayName);
                }
            }

            return availableCultures;
        }
    }
}
