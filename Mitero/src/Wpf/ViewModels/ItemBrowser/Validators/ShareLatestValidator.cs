using Mitero.Services.Capabilities;

namespace Mitero.Wpf.ViewModels.ItemBrowser.Validators
{
    /// <summary>
    /// Sharing the latest version needs every picked item to have that capability. When one does
    /// not, the pick still goes through (the share then carries the chosen versions), with a
    /// warning.
    /// </summary>
    internal class ShareLatestValidator : ItemsValidatorBase
    {
        internal const string NotSupportedMessage = "Some of the selected items cannot be shared as their latest version; the selected versions will be shared.";

        public ShareLatestValidator()
        {
            ValidateAsync = async items =>
                            {
                                var capabilityService = Ioc.ServiceLocator.GetInstance<ICapabilityService>();

                                foreach (var item in items)
                                {
                                    var capabilities = await capabilityService.GetCapabilitiesAsync(item);
                                    if (capabilities == null || !capabilities.SupportsSharingLatestVersion())
                                    {
                                        return new ValidationResult
                                        {
                                            Result = ValidationResultType.Warning,
                                            Message = NotSupportedMessage
                                        };
                                    }
                                }

                                return new ValidationResult { Result = ValidationResultType.Success };
                            };
        }
    }
}
