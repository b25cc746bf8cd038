// Stands in for the cloud API client (ShareFile.Api.Client.Internal): the account kept on this machine.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Security.Cryptography;
using System.Text;
using Newtonsoft.Json;
using Newtonsoft.Json.Converters;
using ShareFile.Api.Client.Models;

namespace ShareFile.Api.Client.Requests.Providers
{
    /// <summary>
    /// The account's files are the folder named by MITERO_CLOUD_ROOT (folders are directories);
    /// everything else (tokens, shares, workflows, ...) is one JSON file beside it, read and
    /// written under a lock for each request.
    /// </summary>
    public static class CloudStore
    {
        public const string RootVariable = "MITERO_CLOUD_ROOT";

        static readonly object Gate = new object();
        static readonly JsonSerializerSettings JsonSettings = new JsonSerializerSettings
        {
            Formatting = Formatting.Indented,
            NullValueHandling = NullValueHandling.Ignore,
            Converters = { new StringEnumConverter() },
        };

        /// <summary>The folder holding the account's files.</summary>
        public static string Root
        {
            get
            {
                var root = Environment.GetEnvironmentVariable(RootVariable);
                if (string.IsNullOrWhiteSpace(root))
                {
                    root = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), "MiteroCloud", "files");
                }
                root = Path.GetFullPath(root).TrimEnd(Path.DirectorySeparatorChar);
                Directory.CreateDirectory(root);
                return root;
            }
        }

        /// <summary>The records file beside the folder: ROOT.json.</summary>
        public static string RecordsFile => Root + ".json";

        /// <summary>Reads the records.</summary>
        public static T Read<T>(Func<StoreData, T> query)
        {
            lock (Gate)
            {
                return query(Load());
            }
        }

        /// <summary>Reads the records, lets the action change them, and writes them back.</summary>
        public static T Update<T>(Func<StoreData, T> action)
        {
            lock (Gate)
            {
                var data = Load();
                var result = action(data);
                Save(data);
                return result;
            }
        }

        /// <summary>The records; a new account is created and saved the first time.</summary>
        static StoreData Load()
        {
            var file = RecordsFile;
            if (System.IO.File.Exists(file))
            {
                return JsonConvert.DeserializeObject<StoreData>(System.IO.File.ReadAllText(file), JsonSettings);
            }
            var data = StoreData.CreateDefault();
            Save(data);
            return data;
        }

        static void Save(StoreData data)
        {
            var file = RecordsFile;
            var temp = file + ".tmp";
            System.IO.File.WriteAllText(temp, JsonConvert.SerializeObject(data, JsonSettings));
            if (System.IO.File.Exists(file))
            {
                System.IO.File.Delete(file);
            }
            System.IO.File.Move(temp, file);
        }

        public static string NewSecret()
        {
            var bytes = new byte[24];
            using (var rng = RandomNumberGenerator.Create())
            {
                rng.GetBytes(bytes);
            }
            return string.Concat(bytes.Select(b => b.ToString("x2")));
        }

        public static string NewId(string prefix) => prefix + Guid.NewGuid().ToString("n").Substring(0, 16);
    }

    public class TokenRecord
    {
        public string AccessToken { get; set; }
        public string RefreshToken { get; set; }
        public DateTimeOffset Expires { get; set; }
        public string Subdomain { get; set; }
        public string ApiControlPlane { get; set; }
        public string ApplicationControlPlane { get; set; }
    }

    public class StoreData
    {
        public AccountUser User { get; set; }
        public Account Account { get; set; }
        public DiskSpace DiskSpace { get; set; }
        public OutlookInformation OutlookInformation { get; set; }
        public List<CapabilityName> Capabilities { get; set; } = new List<CapabilityName>();
        public List<TokenRecord> Tokens { get; set; } = new List<TokenRecord>();
        public List<Session> Sessions { get; set; } = new List<Session>();
        public List<Share> Shares { get; set; } = new List<Share>();
        public List<Workflow> Workflows { get; set; } = new List<Workflow>();
        public List<EncryptedEmail> EncryptedEmails { get; set; } = new List<EncryptedEmail>();
        /// <summary>Keys handed out by connector single sign-on, waiting to be exchanged.</summary>
        public List<string> ConnectorSsoKeys { get; set; } = new List<string>();
        /// <summary>Expiry of uploaded files by path relative to the root.</summary>
        public Dictionary<string, DateTime> FileExpirations { get; set; } = new Dictionary<string, DateTime>();

        /// <summary>A new account: the signed-in system user, every capability, all share access levels.</summary>
        public static StoreData CreateDefault()
        {
            var userName = Environment.UserName;
            var userId = CloudStore.NewId("u");
            var allLevels = Enum.GetValues(typeof(ShareAccessLevels)).Cast<ShareAccessLevels>().Aggregate((a, b) => a | b);
            return new StoreData
            {
                User = new AccountUser
                {
                    Id = userId,
                    UserId = userId,
                    Email = userName + "@localhost",
                    Username = userName + "@localhost",
                    FullName = userName,
                    Company = string.Empty,
                    CanUseFileBox = true,
                    IsConnectorAuthorized = true,
                },
                Account = new Account
                {
                    Id = CloudStore.NewId("a"),
                    // The subdomains the account is reached at are added as tokens are issued for them.
                    Subdomains = new List<string>(),
                    IsFreeTrial = false,
                    PlanTrack = "Enterprise",
                    HasConnector = false,
                    ToolInformation = new List<ToolInformation>(),
                    Preferences = new AccountPreferences
                    {
                        SharePreferences = new SharePreferences
                        {
                            SendShareLinkShareAccessLevels = allLevels,
                            RequestShareLinkShareAccessLevels = allLevels,
                        },
                        ShareIDMaxExpirationDays = -1,
                        RequestIDMaxExpirationDays = -1,
                        RequireLoginOnDownload = false,
                        EnableEncryptedEmailForOutlookPlugin = true,
                        EnablePersonalCloudConnectors = false,
                    },
                },
                DiskSpace = new DiskSpace { EnforceStorageUsage = false },
                OutlookInformation = new OutlookInformation(),
                Capabilities = Enum.GetValues(typeof(CapabilityName)).Cast<CapabilityName>().ToList(),
            };
        }
    }
}
