/*
 * Collects sign-in details for a connector host from the authentication headers the host offered.
 * The constructor stores the host and headers and takes one scheme per header. It then calls Load,
 * which parses a Forms header into a sign-in URL and a token URL, adds the redirect query, decides
 * whether Forms sign-in alone is required and builds the OAuth2 helper. In the Forms path the view
 * passes each browser redirect to TryCompleteFormsAuthenticationAsync. Otherwise the user types a
 * name and password, OkCommand raises AuthenticationFinished, and Credentials yields one
 * credential per scheme with any domain prefix split off the user name.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Security;
using System.Threading.Tasks;
using GalaSoft.MvvmLight;
using GalaSoft.MvvmLight.Command;
using Mitero.Auth.Credentials;
using Mitero.Extensions;
using Mitero.Services;
using Mitero.Wpf.Actions;
using ShareFile.Api.Client.Requests;
using ShareFile.Api.Client.Security.Authentication.OAuth2;

namespace Mitero.Wpf.ViewModels.ConnectorAuthentication
{
    public class ConnectorAuthenticationViewModel : ViewModelBase
    {
        private const string LogPrefix = "[ConnectorAuthenticationViewModel]";
        private static readonly char[] DomainSlashes = { '\\', '/' };
        private OAuth2AuthenticationHelper oauth2AuthenticationHelper;
        /// <summary>
        /// Separator inside the Forms header parameter between the sign-in URL and the token URL;
        /// the surrounding spaces are part of it, so neither URL keeps them.
        /// </summary>
        private const string TknStr = " Token ";
        private const string FormsAuth = "Forms";
        private const string BasicAuth = "Basic";
        private readonly ILoggingService loggingService;
        private string userName;
        private SecureString password;

        /// <summary>
        /// Load runs last because it reads HostUri, AuthenticationHeaders, Schemes and
        /// loggingService, all set above it; a null host or header list throws, and a null name
        /// becomes empty.
        /// </summary>
        public ConnectorAuthenticationViewModel(Uri hostUri, IEnumerable<AuthenticationHeader> headers, string connectorName)
        {
            HostUri = hostUri ?? throw new ArgumentNullException(nameof(hostUri));
            AuthenticationHeaders = headers ?? throw new ArgumentNullException(nameof(headers));
            ConnectorName = connectorName ?? string.Empty;
            // Materialized once, in header order and with duplicates kept; GetCredentials builds
            // one credential for each entry.
            Schemes = headers.Select(i => i.Scheme).ToList();
            OkCommand = new RelayCommand(ExecuteOkCommand, CanExecuteOkCommand);
            loggingService = ServiceLocator.Current.GetInstance<ILoggingService>();

            Load();
        }

        private Uri HostUri { get; }

        private IEnumerable<AuthenticationHeader> AuthenticationHeaders { get; }

        private IEnumerable<string> Schemes { get; }

        public string ConnectorName { get; }

        public bool RequireFormsAuth { get; private set; }

        public Uri FormsAuthUrl { get; private set; }

        public Uri FormsTokenUrl { get; private set; }

        public string HostUriDisplay
        {
            get
            {
                return HostUri.Authority;
            }
        }

        /// <summary>
        /// Evaluated lazily, so each enumeration uses the UserName and Password current at that
        /// moment.
        /// </summary>
        public IEnumerable<SfNetworkCredential> Credentials
        {
            get
            {
                return GetCredentials();
            }
        }

        public string UserName
        {
            get
            {
                return userName;
            }
            set
            {
                Set(ref userName, value);
                // Re-queries CanExecuteOkCommand so the OK button follows each edit; the Password
                // setter does the same.
                OkCommand.RaiseCanExecuteChanged();
            }
        }

        public SecureString Password
        {
            get
            {
                return password;
            }
            set
            {
                Set(ref password, value);
                OkCommand.RaiseCanExecuteChanged();
            }
        }

        public RelayCommand OkCommand { get; }

        public event EventHandler AuthenticationFinished;

        private void Load()
        {
            // Only the first header whose scheme is exactly "Forms" (ordinal, case-sensitive) is
            // parsed.
            var formsAuth = AuthenticationHeaders.FirstOrDefault(i => i.Scheme == FormsAuth);
            if (formsAuth != null)
            {
                var parameter = formsAuth.Parameter ?? string.Empty;
                // For a parameter "A Token B", tknIndex points at the separator, so FormsAuthUrl
                // is built from "A" and FormsTokenUrl from "B".
                var tknIndex = parameter.IndexOf(TknStr, StringComparison.Ordinal);
                if (tknIndex != -1)
                {
                    // UriFormatException derives from FormatException, so a malformed or relative
                    // URL lands here; if only the second fails, FormsAuthUrl stays set while
                    // FormsTokenUrl is null.
                    try
                    {
                        FormsAuthUrl = new Uri(parameter.Substring(0, tknIndex));
                        FormsTokenUrl = new Uri(parameter.Substring(tknIndex + TknStr.Length));
                    }
                    catch (FormatException)
                    {
                        // Do nothing. FormsAuthUrl or FormsTokenUrl will be null.
                    }
                }

                // The redirect can only be built when both URLs parsed; otherwise the raw
                // parameter is logged and the URLs are left as parsing left them.
                if (FormsAuthUrl != null && FormsTokenUrl != null)
                {
                    FixFormsUrls(HostUri);
                }
                else
                {
                    loggingService.Error($"{LogPrefix} Invalid Forms auth parameter: {parameter}");
                }
            }

            // Forms sign-in is required only when it is the sole scheme offered; with any other
            // scheme alongside it, the name-and-password path is used.
            RequireFormsAuth = FormsAuthUrl != null && FormsTokenUrl != null && (Schemes.Count() == 1);
            // Without a token URL the helper falls back to the host's scheme and host name, which
            // drops any port and path.
            oauth2AuthenticationHelper = new OAuth2AuthenticationHelper(FormsTokenUrl ?? new Uri(HostUri.Scheme + "://" + HostUri.Host));
        }

        /// <summary>
        /// Turns FormsAuthUrl into a sign-in URL carrying FormsTokenUrl as redirect_url, adding
        /// root when the host URI yields a non-empty root value; with root "R" the result is
        /// "{auth}?root=R&amp;redirect_url=" followed by the escaped "{token}?root=R".
        /// </summary>
        private void FixFormsUrls([NotNull]Uri hostUri)
        {

            var rootParam = hostUri.GetRootParam();

            if (!string.IsNullOrEmpty(rootParam))
            {
                // The whole redirect, including its own query, is escaped so its "?", "&" and "="
                // stay inside the redirect_url value instead of becoming parameters of the sign-in
                // URL.
                var redirectUrl = Uri.EscapeDataString(FormsTokenUrl + $"?root={rootParam}");

                FormsAuthUrl = new Uri(string.Format("{0}?root={1}&redirect_url={2}", FormsAuthUrl, rootParam, redirectUrl));
            }
            else
            {
                var redirectUrl = Uri.EscapeDataString(FormsTokenUrl.ToString());

                FormsAuthUrl = new Uri(string.Format("{0}?redirect_url={1}", FormsAuthUrl, redirectUrl));
            }
        }


        /// <summary>
        /// Called for each redirect the browser reaches; it returns Incomplete with an empty
        /// message until the helper recognises a completed redirect and the code exchange succeeds,
        /// and then returns the exchange result.
        /// </summary>
        public async Task<FormsAuthenticationResponse> TryCompleteFormsAuthenticationAsync(Uri redirectUri)
        {
            if (oauth2AuthenticationHelper.IsComplete(redirectUri, out var oAuthResponse))
            {
                var actions = new PersonalCloudActions();
                if (HostUri != null)
                {
                    var actionResult = await actions.ExchangeAuthorizationCodeAsync(HostUri, FormsTokenUrl, oAuthResponse);
                    if (actionResult.Success)
                    {
                        return actionResult.Result;
                    }
                }
            }
            return new FormsAuthenticationResponse(FormsAuthStatus.Incomplete, "");
        }

        private bool CanExecuteOkCommand()
        {
            // Checks the user part after any domain, so "DOM\" alone keeps OK disabled; a null
            // password compares as false.
            return !string.IsNullOrEmpty(GetUserName()) && (Password?.Length > 0);
        }

        private void ExecuteOkCommand()
        {
            // Only signals completion; the credentials themselves are read through Credentials.
            AuthenticationFinished?.Invoke(this, EventArgs.Empty);
        }

        private SfNetworkCredential GetCredential(string authScheme)
        {
            return new SfNetworkCredential(authScheme, HostUri, GetUserName(), Password, GetDomain());
        }

        private IEnumerable<SfNetworkCredential> GetCredentials()
        {
            return Schemes.Select(GetCredential);
        }

        /// <summary>
        /// Splits at the first slash only: "A\B\c" gives domain "A" here and user "B\c" from
        /// GetUserName; a name without a slash has an empty domain.
        /// </summary>
        private string GetDomain()
        {
            if (string.IsNullOrWhiteSpace(UserName))
            {
                return string.Empty;
            }

            var domainIndex = UserName.IndexOfAny(DomainSlashes);
            if (domainIndex < 0)
            {
                return string.Empty;
            }

            return UserName.Substring(0, domainIndex);
        }

        /// <summary>
        /// Mirrors GetDomain: the text after the first slash, the whole name when there is none,
        /// and empty for a blank name.
        /// </summary>
        private string GetUserName()
        {
            if (string.IsNullOrWhiteSpace(UserName))
            {
                return string.Empty;
            }

            var domainIndex = UserName.IndexOfAny(DomainSlashes);
            if (domainIndex < 0)
            {
                return UserName;
            }

            return UserName.Substring(domainIndex + 1);
        }
    }
}
