/*
 * Plain result object: an outcome type plus optional message and title text, all settable.
 */
namespace Mitero.Wpf.ViewModels.ItemBrowser.Validators
{
    public class ValidationResult
    {
        public ValidationResultType Result { get; set; }
        public string Message { get; set; }
        public string Title { get; set; }
    }
}
