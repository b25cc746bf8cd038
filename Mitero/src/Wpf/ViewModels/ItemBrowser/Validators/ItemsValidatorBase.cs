/*
 * Derived validators assign ValidateAsync, a delegate that checks a set of items and returns a
 * validation result asynchronously.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using ShareFile.Api.Client.Models;

namespace Mitero.Wpf.ViewModels.ItemBrowser.Validators
{
    internal abstract class ItemsValidatorBase
    {
        public Func<IEnumerable<Item>, Task<ValidationResult>> ValidateAsync { get; set; }
    }
}
