using System;
using System.IO;
using System.Security.Cryptography;
using System.Text;
using System.Threading.Tasks;
using Mitero.Services;
using Newtonsoft.Json;
using ShareFile.Api.Client.Security.Authentication.OAuth2;

namespace Mitero.Auth.VdaSSO
{
    /// <summary>
    /// Keeps the token from the VDA SSO exchange in a file under the application data folder,
    /// encrypted with DPAPI for the current user, so the token exchanger writes it and the add-in
    /// reads it.
    /// </summary>
    public class VdaSsoTokenStorageProvider : IVdaSsoTokenStorageProvider
    {
        const string LogPrefix = "[VdaSsoTokenStorageProvider]";
        const string TokenFileName = "vdasso.token";
        readonly ILoggingService loggingService;

        public VdaSsoTokenStorageProvider(ILoggingService loggingService)
        {
            this.loggingService = loggingService;
        }

        static string TokenFilePath => Path.Combine(Globals.AppDataPath, TokenFileName);

        /// <summary>
        /// Throws when the token cannot be written.
        /// </summary>
        public Task SaveAsync(OAuthToken token)
        {
            if (token == null)
                throw new ArgumentNullException(nameof(token));

            return Task.Run(() =>
            {
                var stored = new StoredToken
                {
                    AccessToken = token.AccessToken,
                    RefreshToken = token.RefreshToken,
                    TokenType = token.TokenType,
                    Subdomain = token.Subdomain,
                    ApiControlPlane = token.ApiControlPlane,
                    ApplicationControlPlane = token.ApplicationControlPlane,
                    ExpirationDate = token.ExpirationDate
                };
                byte[] tokenBytes = Encoding.UTF8.GetBytes(JsonConvert.SerializeObject(stored));
                byte[] encryptedBytes = ProtectedData.Protect(tokenBytes, Globals.DpapiEntropy, DataProtectionScope.CurrentUser);

                Directory.CreateDirectory(Globals.AppDataPath);
                File.WriteAllBytes(TokenFilePath, encryptedBytes);
                loggingService.Info($"{LogPrefix} Saved the VDA SSO token, expiring {stored.ExpirationDate:u}.");
            });
        }

        /// <summary>
        /// Returns null when no token is stored or the stored one cannot be read.
        /// </summary>
        public Task<OAuthToken> LoadAsync()
        {
            return Task.Run(() =>
            {
                try
                {
                    if (!File.Exists(TokenFilePath))
                    {
                        loggingService.Info($"{LogPrefix} No stored VDA SSO token.");
                        return null;
                    }

                    // Decrypting only works for the same user and entropy that were used to Protect.
                    byte[] tokenBytes = ProtectedData.Unprotect(File.ReadAllBytes(TokenFilePath), Globals.DpapiEntropy, DataProtectionScope.CurrentUser);
                    StoredToken stored = JsonConvert.DeserializeObject<StoredToken>(Encoding.UTF8.GetString(tokenBytes));
                    if (stored == null)
                        return null;

                    return new OAuthToken
                    {
                        AccessToken = stored.AccessToken,
                        RefreshToken = stored.RefreshToken,
                        TokenType = stored.TokenType,
                        Subdomain = stored.Subdomain,
                        ApiControlPlane = stored.ApiControlPlane,
                        ApplicationControlPlane = stored.ApplicationControlPlane,
                        ExpirationDate = stored.ExpirationDate
                    };
                }
                catch (Exception ex)
                {
                    loggingService.Error(ex, $"{LogPrefix} Unable to load the stored VDA SSO token.");
                    return null;
                }
            });
        }

        /// <summary>
        /// The stored shape; the expiry is kept as a date, since a lifetime in seconds means
        /// nothing once the token has been stored.
        /// </summary>
        class StoredToken
        {
            public string AccessToken { get; set; }
            public string RefreshToken { get; set; }
            public string TokenType { get; set; }
            public string Subdomain { get; set; }
            public string ApiControlPlane { get; set; }
            public string ApplicationControlPlane { get; set; }
            public DateTimeOffset ExpirationDate { get; set; }
        }
    }
}
