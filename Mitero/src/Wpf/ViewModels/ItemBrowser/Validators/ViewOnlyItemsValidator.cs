/*
 * Fails a view-only share when the helper's check of the items is not allowed. It then returns an
 * Error result with the helper's message, or the cannot-send text when that message is null;
 * otherwise it reports success.
 */
using System.Threading.Tasks;
using Mitero.Helpers;
using Mitero.Localization;
using ShareFile.Api.Client.Models;

namespace Mitero.Wpf.ViewModels.ItemBrowser.Validators
{
    internal class ViewOnlyItemsValidator : ItemsValidatorBase
    {
        public ViewOnlyItemsValidator()
        {
            ValidateAsync = items =>
                            {
                                var validationResult = ViewOnlyHelper.AreShareFileFilesValidForViewOnly(items);

                                // A null helper result is treated as allowed and falls through to
                                // Success.
                                if (validationResult is not null && !validationResult.IsAllowed)
                                {
                                    // No Title is set, so callers get only the result type and the
                                    // message.
                                    return Task.FromResult(
                                        new ValidationResult
                                        {
                                            Result = ValidationResultType.Error,
                                            Message = validationResult.ErrorMessage ?? Localized
                                                .ConnectorShareFileCantSend
                                        });
                                }

                                return Task.FromResult(new ValidationResult {Result = ValidationResultType.Success});
                            };
        }
    }
}
