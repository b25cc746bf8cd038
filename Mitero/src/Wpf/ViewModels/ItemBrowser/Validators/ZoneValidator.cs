/*
 * Sets the inherited ValidateAsync delegate in the constructor. It counts the distinct zone ids in
 * the selection and returns an Error with a title when it finds more than one, and Success
 * otherwise, as an already completed task.
 */
using System;
using System.Linq;
using System.Threading.Tasks;
using Mitero.Localization;

namespace Mitero.Wpf.ViewModels.ItemBrowser.Validators
{
    /// <summary>
    /// One share lives in one zone, so items from more than one zone cannot go together. Items
    /// without a zone are not counted.
    /// </summary>
    internal class ZoneValidator : ItemsValidatorBase
    {
        public ZoneValidator()
        {
            ValidateAsync = items =>
                            {
                                // Ids that differ only in letter case count as one zone, and null
                                // or empty ids are dropped, so a selection with no zones counts 0
                                // and passes; for example, "a", "A" and null count 1.
                                var zoneCount = items
                                    .Select(i => i.Zone?.Id)
                                    .Where(id => !string.IsNullOrEmpty(id))
                                    .Distinct(StringComparer.OrdinalIgnoreCase)
                                    .Count();

                                if (zoneCount > 1)
                                {
                                    return Task.FromResult(
                                        new ValidationResult
                                        {
                                            Result = ValidationResultType.Error,
                                            Message = Localized.FilesInMultipleZones,
                                            Title = Localized.FilesInMultipleZonesTitle
                                        });
                                }

                                return Task.FromResult(new ValidationResult { Result = ValidationResultType.Success });
                            };
        }
    }
}
