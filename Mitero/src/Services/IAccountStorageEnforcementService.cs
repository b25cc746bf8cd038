namespace Mitero.Services
{
    /// <summary>
    /// Holds whether the account is over its storage limit, so other features can check it before
    /// uploading.
    /// </summary>
    public interface IAccountStorageEnforcementService
    {
        /// <summary>
        /// Flag for determining whether the account storage limit has been exceeded.
        /// </summary>
        bool IsAccountStorageEnforcement { get; }

        /// <summary>
        /// Updates the account storage enforcement status based on the given flag.
        /// </summary>
        /// <param name="isAccountStorageLimitExceeded">A flag indicating whether the account storage limit has been exceeded.</param>
        void UpdateAccountStorageEnforcementStatus(bool isAccountStorageLimitExceeded);
    }
}
