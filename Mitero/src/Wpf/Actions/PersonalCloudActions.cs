/*
 * Completes an OAuth sign-in by turning the provider's response into a forms authentication
 * status. An error or a missing code returns at once. A code is exchanged for a token, which is
 * then registered as a bearer credential on the shared client.
 */
using Mitero.Extensions;
using ShareFile.Api.Client;
using ShareFile.Api.Client.Credentials;
using ShareFile.Api.Client.Extensions;
using ShareFile.Api.Client.Models;
using ShareFile.Api.Client.Requests;
using ShareFile.Api.Client.Security.Authentication.OAuth2;
using ShareFile.Api.Client.Utilities;
using System;
using System.Threading.Tasks;

namespace Mitero.Wpf.Actions
{
	public class PersonalCloudActions : IPersonalCloudActions
	{
		protected IShareFileClient ShareFileClient
		{
			get { return ServiceLocator.Current.GetInstance<IShareFileClient>(); }
		}

		public async Task<ActionResult<FormsAuthenticationResponse>> ExchangeAuthorizationCodeAsync([NotNull] Uri hostUri, Uri tokenUri, IOAuthResponse response)
        {
			// Exchange authorization code
			var oauthError = response as OAuthError;
			if (oauthError != null)
			{
				var message = oauthError.ErrorDescription;
				// The argument is not an Exception, so the generic Create overload is chosen and
				// the response becomes the Result of a successful ActionResult.
				return ActionResult.Create(new FormsAuthenticationResponse(FormsAuthStatus.OAuthError, message));
			}

			if (response is OAuthAuthorizationCode authorizationCode && authorizationCode.Code != null) {

				var step = await new SafeAction
				(
					async() => {
						var root = hostUri.GetRootParam();
						var token = await new Query<OAuthToken>(ShareFileClient).Ids(tokenUri)
							.QueryString("code", authorizationCode.Code)
							.QueryString("root", root)
							.ExecuteAsync().ConfigureAwait(false);
						// The connector's requests go to its host, which is where the token is presented.
						ShareFileClient.AddCredentials(hostUri, "Bearer", new OAuth2Credential(token));
				});
					
				// A failure in the query or in adding the credential is caught by SafeAction and
				// reported as TokenExchangeFailed with its message; on success the message is
				// null.
				return ActionResult.Create(new FormsAuthenticationResponse(step.Success ? FormsAuthStatus.Success : FormsAuthStatus.TokenExchangeFailed, step.Exception?.Message));
			}

			return ActionResult.Create(new FormsAuthenticationResponse(FormsAuthStatus.Incomplete));
		}
    }
}
