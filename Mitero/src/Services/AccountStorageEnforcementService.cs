/*
 * Tracks whether the account is under storage enforcement as an in-memory flag that starts false,
 * and logs only when an update changes it.
 */
namespace Mitero.Services
{
    public class AccountStorageEnforcementService : IAccountStorageEnforcementService
    {
        private const string LogPrefix = "[AccountStorageEnforcementService]";
        private readonly ILoggingService loggingService;
        public bool IsAccountStorageEnforcement { get; private set; }
        public AccountStorageEnforcementService(ILoggingService loggingService)
        {
            this.loggingService = loggingService;
        }
        public void UpdateAccountStorageEnforcementStatus(bool isAccountStorageLimitExceeded)
        {
            // Repeated updates with the same value are ignored, so one log line is written per
            // change.
            if (isAccountStorageLimitExceeded != IsAccountStorageEnforcement)
            {
                IsAccountStorageEnforcement = isAccountStorageLimitExceeded;
                loggingService.Info($"{LogPrefix}, account storage enforcement value is set to: {IsAccountStorageEnforcement} ");
            }
        }
    }
}
