namespace Mitero.Wpf.Enumerations
{
    /// <summary>
    /// Indicates access to the share
    /// </summary>
    public enum ShareAccessLevel
    {
        /// <summary>
        /// Anonymous access.
        /// </summary>
        Anonymous,

        /// <summary>
        /// Requires recipients to provide name and password for share access.
        /// </summary>
        NameAndEmail,

        /// <summary>
        /// Requires recipients to have an registered account for access.
        /// </summary>
        LoginRequired,

        /// <summary>
        /// Requires user to be a full ShareFile user.
        /// </summary>
        LoginRequiredEmployeesOnly,

        /// <summary>
        /// Requires user to be a client user.
        /// </summary>
        LoginRequiredClientsAndEmployees
    }
}
