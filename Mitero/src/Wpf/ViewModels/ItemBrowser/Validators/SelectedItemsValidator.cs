/*
 * Builds a usage-specific list of validators from the options at construction and runs them in
 * that order over the selected items, returning the first result that is not a success. A null
 * result from a validator counts as passing. With no validators, or when all pass, the caller gets
 * a new Success result.
 */
using System.Collections.Generic;
using System.Threading.Tasks;
using Mitero.Enums;
using Mitero.Fetchers;
using Mitero.Wpf.Models;
using ShareFile.Api.Client.Models;

namespace Mitero.Wpf.ViewModels.ItemBrowser.Validators
{
    internal class SelectedItemsValidator : ISelectedItemsValidator
    {
        private readonly List<ItemsValidatorBase> itemValidators = new List<ItemsValidatorBase>();

        public async Task<ValidationResult> ApplyValidationsAsync(IEnumerable<Item> items)
        {
            foreach (var validator in itemValidators)
            {
                var validationResult = await validator.ValidateAsync(items);

                // Stops at the first failure, so later validators never run. For example, in a
                // send share with view-only and share-latest both on, a view-only error is
                // returned and the share-latest check is skipped.
                if (validationResult is not null && validationResult.Result != ValidationResultType.Success)
                {
                    return validationResult;
                }
            }

            return await Task.FromResult(new ValidationResult { Result = ValidationResultType.Success });
        }

        public SelectedItemsValidator(ItemBrowserOptions options)
        {
            if (options.ViewOnly && options.ItemBrowserUsage == ItemBrowserUsage.SendShare)
            {
                itemValidators.Add(new ViewOnlyItemsValidator());
            }

            if (options.ContentControlEnabled && options.ItemBrowserUsage == ItemBrowserUsage.SendShare)
            {
                itemValidators.Add(new ContentControlValidator());
            }

            if (options.ItemBrowserUsage == ItemBrowserUsage.SaveToFolder)
            {
                // Only the save usage fetches the item fetcher from the service locator, and it is
                // passed to PccAuthValidator.
                var itemFetcher = Ioc.ServiceLocator.GetInstance<IItemFetcher>();
                itemValidators.Add(new PccAuthValidator(itemFetcher));
            }

            if (options.ItemBrowserUsage == ItemBrowserUsage.SendShare ||
                options.ItemBrowserUsage == ItemBrowserUsage.EncryptedEmail)
            {
                itemValidators.Add(new ZoneValidator());
            }

            if (options.ShareLatestVersion && options.ItemBrowserUsage == ItemBrowserUsage.SendShare)
            {
                itemValidators.Add(new ShareLatestValidator());
            }
        }
    }
}
