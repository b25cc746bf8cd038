/*
 * Fetches an OAuth token from the token provider, then passes it to the storage provider, logging
 * each outcome. Saving is attempted only after a non-null token is obtained. Exceptions from
 * either provider call are caught and logged rather than rethrown.
 */
using System;
using System.Threading.Tasks;

using Mitero.Auth.VdaSSO;
using Mitero.Services;
using ShareFile.Api.Client.Security.Authentication.OAuth2;

namespace Mitero.VdaTokenExchanger.Services
{
    public class TokenExchanger : ITokenExchanger
    {
        private const string LogPrefix = "[VdaTokenExchanger]";

        public IVdaSsoTokenProvider VdaSsoTokenProvider { get; }

        public IVdaSsoTokenStorageProvider VdaSsoTokenStorageProvider { get; }

        public ILoggingService LoggingService { get; }

        /// <summary>
        /// The container that registers this class supplies these dependencies, and they are stored
        /// without null checks.
        /// </summary>
        public TokenExchanger(IVdaSsoTokenProvider vdaSsoTokenProvider, IVdaSsoTokenStorageProvider vdaSsoTokenStorageProvider, ILoggingService loggingService)
        {
            VdaSsoTokenProvider = vdaSsoTokenProvider;
            VdaSsoTokenStorageProvider = vdaSsoTokenStorageProvider;
            LoggingService = loggingService;
        }

        public async Task ExchangeAsync()
        {
            LoggingService.Info($"{LogPrefix} Starting exchange.");

            // Declared outside the try so the save step below can use the fetched token.
            OAuthToken token = null;

            try
            {
                // get a new token
                token = await VdaSsoTokenProvider.GetOAuthToken(false);
                // A null token counts as a failure and ends the run without saving.
                if (token == null)
                {
                    LoggingService.Warn($"{LogPrefix} Unable to get OAuth token - token returned from VdaSsoTokenProvider.GetOAuthToken was NULL.");
                    return;
                }
            }
            catch (Exception ex)
            {
                LoggingService.Error(ex, $"{LogPrefix} Unable to get OAuth token.");
                return;
            }

            // A failed save is logged once and not retried.
            try
            {
                // save token
                await VdaSsoTokenStorageProvider.SaveAsync(token);
            }
            catch (Exception ex)
            {
                LoggingService.Error(ex, $"{LogPrefix} Unable to save OAuth token.");
            }
        }
    }
}
