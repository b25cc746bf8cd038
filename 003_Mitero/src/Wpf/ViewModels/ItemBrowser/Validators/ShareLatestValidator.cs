using Mitero.Extensions;

namespace Mitero.Wpf.ViewModels.ItemBrowser.Validators
{
    /// <summary>
    /// Sharing the latest version needs every picked item to support it. When one does not, the
    /// pick still goes through (the share falls back to the chosen versions), with a warning.
    /// </summary>
    internal class ShareLatestValidator : ItemsValidatorBase
    {
        internal const string NotSupportedMessage = "Some of the selected items cannot be shared as their latest version; the selected versions will be shared.";

        public ShareLatestValidator()
        {
            ValidateAsync = async items =>
                            {
                                if (!await items.CanShareLatestVersionAsync())
                                {
                                    return new ValidationResult
                                    {
                                        Result = ValidationResultType.Warning,
                                        Message = NotSupportedMessage
                                    };
                                }

                                return new ValidationResult { Result = ValidationResultType.Success };
                            };
        }
    }
}
