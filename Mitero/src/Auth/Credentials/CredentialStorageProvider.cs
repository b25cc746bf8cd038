/*
 * Persists network credentials for the current Windows user in the auth settings. The whole list
 * is serialized to JSON, encrypted with DPAPI in CurrentUser scope with the shared entropy,
 * base64-encoded into one setting and saved; reading reverses those steps. Every public method
 * takes one static lock and, apart from null-argument checks, catches and logs its own failures
 * instead of throwing. Entries are identified by resource URI authority together with
 * authentication type.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Security.Cryptography;
using System.Text;
using Mitero.Services;
using Newtonsoft.Json;

namespace Mitero.Auth.Credentials
{
    public class CredentialStorageProvider : ICredentialStorageProvider
    {
        const string LogPrefix = "[CredentialStorageProvider]";
        /// <summary>
        /// Static, so all instances share it. The public methods call each other while holding it,
        /// which works because Monitor locks are re-entrant.
        /// </summary>
        static readonly object NetworkCredentialLock = new object();
        readonly ISettingsProvider settingsProvider;
        readonly ILoggingService loggingService;

        public CredentialStorageProvider(ISettingsProvider settingsProvider, ILoggingService loggingService)
        {
            this.settingsProvider = settingsProvider;
            this.loggingService = loggingService;
        }

        public void StoreNetworkCredential(SfNetworkCredential credential)
        {
            if (credential == null)
                throw new ArgumentNullException("credential");

            lock (NetworkCredentialLock)
            {
                try
                {
                    // Retrieve yields a List when data exists; its empty result is not a List, so
                    // the cast gives null and a new list is started.
                    List<SfNetworkCredential> creds = GetNetworkCredentials() as List<SfNetworkCredential> ?? new List<SfNetworkCredential>();
                    // Replaces rather than duplicates: any entry with the same host-and-port
                    // authority and authentication type is removed first.
                    creds.RemoveAll(c => c.ResourceUri.Authority == credential.ResourceUri.Authority && c.AuthenticationType == credential.AuthenticationType);
                    creds.Add(credential);
                    Store(creds);
                }
                catch (Exception ex)
                {
                    loggingService.Error(ex, LogPrefix + " Unable to store network credential.");
                }
            }
        }

        public SfNetworkCredential GetNetworkCredential(Uri uri)
        {
            if (uri == null) throw new ArgumentNullException("uri");

            lock (NetworkCredentialLock)
            {
                try
                {
                    // Matches on authority only, so when one host has several authentication types
                    // stored, the first one in the list is returned.
                    return GetNetworkCredentials().FirstOrDefault(c => c.ResourceUri.Authority == uri.Authority);
                }
                catch (Exception ex)
                {
                    loggingService.Error(ex, LogPrefix + " Unable to get network credential.");
                    return null;
                }
            }
        }

        /// <summary>
        /// Get all network credentials saved to storage. In the event of an error, an empty collection is returned.
        /// </summary>
        public IEnumerable<SfNetworkCredential> GetNetworkCredentials()
        {
            lock (NetworkCredentialLock)
            {
                try
                {
                    return Retrieve();
                }
                catch (Exception ex)
                {
                    loggingService.Error(ex, LogPrefix + " Unable to get network credentials.");
                    return Enumerable.Empty<SfNetworkCredential>();
                }
            }
        }

        public bool DeleteNetworkCredential(SfNetworkCredential credential)
        {
            if (credential == null) throw new ArgumentNullException("credential");

            lock (NetworkCredentialLock)
            {
                try
                {
                    // An empty store yields no List here, and the exception that follows is caught
                    // below and reported as false.
                    List<SfNetworkCredential> credentials = GetNetworkCredentials() as List<SfNetworkCredential>;
                    // Returns false without saving when no entry has the same authority and
                    // authentication type.
                    if (credentials.RemoveAll(c => c.ResourceUri.Authority == credential.ResourceUri.Authority && c.AuthenticationType == credential.AuthenticationType) == 0)
                        return false;

                    Store(credentials);
                    return true;
                }
                catch (Exception ex)
                {
                    // Logged at Debug level, unlike the Error logging in the other methods.
                    loggingService.Debug(ex, LogPrefix + " Unable to delete network credential.");
                    return false;
                }
            }
        }

        IEnumerable<SfNetworkCredential> Retrieve()
        {
            // Nothing stored yet gives an empty result without calling DPAPI.
            if (string.IsNullOrWhiteSpace(settingsProvider.AuthSettings.NetworkCredentials))
                return Enumerable.Empty<SfNetworkCredential>();

            byte[] data = Convert.FromBase64String(settingsProvider.AuthSettings.NetworkCredentials);

            // CurrentUser scope with the same entropy as Store means only the same Windows user
            // can decrypt. Otherwise Unprotect throws, and the public callers return an empty
            // result or null.
            byte[] credentialBytes = ProtectedData.Unprotect(data, Globals.DpapiEntropy, DataProtectionScope.CurrentUser);
            string credentialJson = Encoding.UTF8.GetString(credentialBytes);
            List<DeserializableNetworkCredential> deserializedCreds = JsonConvert.DeserializeObject<List<DeserializableNetworkCredential>>(credentialJson);

            // A stored JSON null deserializes to null and is treated as empty.
            if (deserializedCreds == null)
                return Enumerable.Empty<SfNetworkCredential>();

            // Materialized as a List so StoreNetworkCredential and DeleteNetworkCredential can
            // modify it and pass it back to Store.
            return deserializedCreds
                   .Select(c => new SfNetworkCredential(c.AuthenticationType, c.ResourceUri, c.UserName, c.Password, c.Domain))
                   .ToList();
        }

        void Store(List<SfNetworkCredential> credentials)
        {
            // Serialized from SfNetworkCredential's public properties; Retrieve reads the same
            // property names into DeserializableNetworkCredential and rebuilds each entry with the
            // string-password constructor.
            var credentialJson = JsonConvert.SerializeObject(credentials);
            byte[] credentialBytes = Encoding.UTF8.GetBytes(credentialJson);
            byte[] encryptedBytes = ProtectedData.Protect(credentialBytes, Globals.DpapiEntropy, DataProtectionScope.CurrentUser);

            // The whole list is rewritten on every change and saved immediately.
            settingsProvider.AuthSettings.NetworkCredentials = Convert.ToBase64String(encryptedBytes);
            settingsProvider.AuthSettings.Save();
        }

        /// <summary>
        /// Settable shape matching the stored JSON field names, used only for reading.
        /// </summary>
        struct DeserializableNetworkCredential
        {
            public string AuthenticationType { get; set; }
            public Uri ResourceUri { get; set; }
            public string Domain { get; set; }
            public string Password { get; set; }
            public string UserName { get; set; }
        }
    }
}
