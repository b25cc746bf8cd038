using System;
using System.Linq;
using System.Threading.Tasks;
using Mitero.Extensions;
using Mitero.Fetchers;
using Mitero.Localization;
using ShareFile.Api.Client.Models;

namespace Mitero.Wpf.ViewModels.ItemBrowser.Validators
{
    /// <summary>
    /// A personal cloud folder picked as a save target must be reachable with the user's
    /// credentials: its children are read once, which signs in to the connector when needed. A
    /// failure blocks the pick.
    /// </summary>
    internal class PccAuthValidator : ItemsValidatorBase
    {
        public PccAuthValidator(IItemFetcher itemFetcher)
        {
            if (itemFetcher == null)
            {
                throw new ArgumentNullException(nameof(itemFetcher));
            }

            ValidateAsync = async items =>
                            {
                                foreach (var folder in items.OfType<Folder>().Where(f => f.url.IsPersonalCloudConnectorItem()))
                                {
                                    try
                                    {
                                        await itemFetcher.GetChildrenAsync(folder);
                                    }
                                    catch (Exception ex)
                                    {
                                        return new ValidationResult
                                        {
                                            Result = ValidationResultType.Error,
                                            Message = string.IsNullOrWhiteSpace(ex.Message) ? Localized.UploadPermissionError : ex.Message,
                                            Title = Localized.CantConnect
                                        };
                                    }
                                }

                                return new ValidationResult { Result = ValidationResultType.Success };
                            };
        }
    }
}
