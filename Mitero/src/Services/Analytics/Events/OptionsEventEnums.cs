namespace Mitero.Services.Analytics.Events
{
    /// <summary>
    /// Item being saved, i.e. saving Attach Files is different than Share Latest Version option. 
    /// </summary>
    public enum OptionsEventCategory
    {
        /// <summary>
        /// Option categories.
        /// </summary>
        General, AttachFiles, RequestFiles, EncryptEmail, InsertLink
    }

    /// <summary>
    /// Values stored in attribute's event: OptionsEventResult
    /// </summary>
    public enum OptionsEventResult
    {
        /// <summary>
        /// Default means the defaults were kept; Save means the user saved changes.
        /// </summary>
        Default, Save
    }
}
