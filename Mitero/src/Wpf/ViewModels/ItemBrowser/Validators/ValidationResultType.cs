namespace Mitero.Wpf.ViewModels.ItemBrowser.Validators
{
    /// <summary>
    /// Defines a classification of the result.
    /// </summary>
    public enum ValidationResultType
    {
        /// <summary>
        /// No issues.
        /// </summary>
        Success,
        
        /// <summary>
        /// Non-Blocking warnings.
        /// </summary>
        Warning,

        /// <summary>
        /// Blocking errors.
        /// </summary>
        Error
    }
}
