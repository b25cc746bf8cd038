/*
 * Sets the inherited ValidateAsync delegate once, in the constructor. The delegate passes the
 * whole selection to ContentControlHelper and turns its yes or no into an Error or a Success
 * result.
 */
using System.Threading.Tasks;
using Mitero.Helpers;
using Mitero.Localization;

namespace Mitero.Wpf.ViewModels.ItemBrowser.Validators
{
    /// <summary>
    /// With content control on (download or edit rights), folders cannot be shared; only files
    /// pass.
    /// </summary>
    internal class ContentControlValidator : ItemsValidatorBase
    {
        public ContentControlValidator()
        {
            // The check does no asynchronous work, so both outcomes are wrapped in already
            // completed tasks with Task.FromResult rather than written as an async lambda.
            ValidateAsync = items =>
                            {
                                if (!ContentControlHelper.AreShareFileFilesValidForContentControl(items))
                                {
                                    return Task.FromResult(
                                        new ValidationResult
                                        {
                                            Result = ValidationResultType.Error,
                                            Message = Localized.ContentControlWarningOnFolderSelect
                                        });
                                }

                                return Task.FromResult(new ValidationResult { Result = ValidationResultType.Success });
                            };
        }
    }
}
