/*
 * Obtains a SAML assertion by walking an account subdomain's sign-in flow with Windows
 * credentials, without a browser. GetSamlToken builds the start and stop URLs and runs Follow on a
 * background task. Follow makes one request per hop, follows Location headers itself, submits any
 * HTML form it finds, and carries cookies between hops. It recurses until the next URL's host and
 * path equal the stop URL. The SAMLResponse field of the form aimed at that URL is returned as the
 * token.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using System.Net;
using System.Globalization;
using System.Linq;
using Mitero.Exceptions;
using Mitero.Services;

namespace Mitero.Auth.SAML
{
    public class SamlAuthentication : ISamlAuthentication
    {
        const string LogPrefix = "[SamlAuthentication]";
        readonly ILoggingService loggingService;
      
        const string StartUrlFormat = "saml/login?profile=active";
        const string StopUrlFormat = "saml/acs";
        /// <summary>
        /// Follow throws once the counter reaches this value, which caps one token request at 20
        /// HTTP requests.
        /// </summary>
        const int MaxRedirects = 20;

        public SamlAuthentication(ILoggingService loggingService)
        {
            this.loggingService = loggingService;
        }

        public Task<SamlAuthenticationResponse> GetSamlToken(NetworkCredential credentials, string subdomain, string appControlPlane, string preferredSamlProvider)
        {
            // The whole URL is lowercased; when a preferred provider is given, its escaped value
            // is appended and lowercased as well.
            string startUrl = string.Format("https://{0}.{1}/{2}", subdomain, appControlPlane, StartUrlFormat).ToLower();
            if (!string.IsNullOrEmpty(preferredSamlProvider))
                startUrl = (startUrl + "&idpentityid=" + Uri.EscapeDataString(preferredSamlProvider)).ToLower();
            string stopUrl = string.Format("https://{0}.{1}/{2}", subdomain, appControlPlane, StopUrlFormat).ToLower();

            // Follow blocks on synchronous requests, so it runs on a task and the caller gets a
            // Task back right away.
            return Task.Factory.StartNew(() =>
            {
                // Starts with no post data, so the first request carries no form fields.
                string samlToken = Follow(startUrl, stopUrl, new Dictionary<string, List<string>>(), new CookieContainer(), credentials, 0);
                return new SamlAuthenticationResponse() { SamlToken = samlToken, Subdomain = subdomain, AppControlPlane = appControlPlane };
            });
        }

        string Follow(string nextUrl, string stopUrl, IDictionary<string, List<string>> postData, CookieContainer cookies, NetworkCredential credentials, int numRedirects)
        {
            // numRedirects starts at 0, so calls 0 through 19 make requests and the 21st call
            // throws.
            if (numRedirects >= MaxRedirects)
                throw new RedirectLimitExceededException("Exceeded redirect limit.");

            using (WebResponse response = BuildRequest(nextUrl, postData, cookies, credentials).GetResponse())
            {
                string body = response.GetBody();
                // Without a Location header the body is treated as an auto-submit form: its input
                // fields become the next request's post data and its action becomes the next URL.
                if (string.IsNullOrEmpty(response.Headers["location"]))
                {
                    // no redirects...check for form post
                    try
                    {
                        // Grouped by name so repeated input names keep all their values in order;
                        // two inputs named a with values x and y give a: [x, y].
                        postData = GetFormFields(body).ToLookup(kvp => kvp.Key, kvp => kvp.Value).ToDictionary(pair => pair.Key, pair => pair.ToList());
                        nextUrl = GetSubmitUrlFromBody(body);
                    }
                    catch (Exception e)
                    {
                        // On a parse failure, whichever of postData and nextUrl was not yet
                        // reassigned keeps its previous value and the walk goes on.
                        loggingService.Error(e, LogPrefix + " Unable to parse post data.");
                    }
                }
                else
                {
                    loggingService.Debug(LogPrefix + " Response headers[location] is not empty.");
                    // A redirect resets the post data so form fields are not sent again on the
                    // next hop.
                    postData = new Dictionary<string, List<string>>();
                    nextUrl = response.Headers["location"];
                }

                if (!nextUrl.StartsWith("https://", false, CultureInfo.InvariantCulture))
                    nextUrl = "https://" + response.ResponseUri.Host + nextUrl;

                // Cookies are registered against the next URL rather than the response URL; any
                // the container rejects for that URI are dropped silently.
                foreach (Cookie c in ParseSetCookies(response.Headers["Set-Cookie"], response.ResponseUri.Host))
                {
                    try { cookies.Add(new Uri(nextUrl), c); }
                    catch { }
                }
            }

            // Only host and path are compared, ignoring case, so the query string and scheme do
            // not affect when the walk stops.
            if (Uri.Compare(new Uri(nextUrl), new Uri(stopUrl), UriComponents.Host | UriComponents.Path, UriFormat.SafeUnescaped, StringComparison.OrdinalIgnoreCase) != 0)
                return Follow(nextUrl, stopUrl, postData, cookies, credentials, numRedirects + 1);

            // The assertion is read from the form that targets the stop URL; that form itself is
            // never submitted.
            if (postData.ContainsKey("SAMLResponse"))
                return postData["SAMLResponse"][0];

            throw new KeyNotFoundException("SAMLResponse value not found on return to /saml/acs.");
        }

        WebRequest BuildRequest(string url, IDictionary<string, List<string>> data, CookieContainer cookies, NetworkCredential credentials)
        {
            var request = ServiceLocator.Current.GetInstance<IHttpWebRequestService>().CreateWebRequest(url);
            // Redirects are disabled so Follow sees each Location header and can carry cookies and
            // credentials across hops.
            request.AllowAutoRedirect = false;
            request.CookieContainer = cookies;
            request.Credentials = credentials;
            // Post data is attached only when there is at least one field; otherwise the request
            // is sent as created.
            if (data != null && data.Count > 0)
                request.AddPostData(data);

            return request;
        }

        static IEnumerable<KeyValuePair<string, string>> GetFormFields(string html)
        {
            int inputStart = 0;
            while (true)
            {
                // Searches from inputStart + 1 so each pass moves beyond the previous tag.
                inputStart = html.IndexOf("<input", inputStart + 1);
                if (inputStart == -1) yield break;

                int inputEnd = html.IndexOf(">", inputStart);
                // Adding 6 skips the five characters of name= plus the opening quote, so keys are
                // read from double-quoted attributes; value= uses 7 the same way.
                int keyStart = html.IndexOf("name=", inputStart) + 6;
                int keyEnd = html.IndexOf("\"", keyStart);
                string key = html.Substring(keyStart, keyEnd - keyStart);
                int valStart = html.IndexOf("value=", inputStart) + 7;
                int valEnd = html.IndexOf("\"", valStart);
                string val = html.Substring(valStart, valEnd - valStart);

                // A pair is kept only when both attributes start before this tag's closing '>', so
                // a name or value from a later tag is not paired with this input.
                if (keyStart < inputEnd && valStart < inputEnd)
                    yield return new KeyValuePair<string, string>(key, val);
            }
        }

        static string GetSubmitUrlFromBody(string body)
        {
            // Takes the first action attribute in the body; adding 8 skips action= and its opening
            // quote.
            int urlStart = body.IndexOf("action=", StringComparison.Ordinal) + 8;
            int urlEnd = body.IndexOf("\"", urlStart, StringComparison.Ordinal);
            return body.Substring(urlStart, urlEnd - urlStart);
        }

        /// <summary>
        /// Tokenizer states: reading the cookie name, its value, an attribute name or an attribute
        /// value, or emitting the finished cookie.
        /// </summary>
        enum ParseCookieState { CookieName, CookieValue, PropertyName, PropertyValue, CookieDone }

        static IEnumerable<Cookie> ParseSetCookies(string setCookie, string host)
        {
            if (string.IsNullOrEmpty(setCookie))
                yield break;

            // Appended so the last cookie ends on a comma like the others.
            setCookie += ",";

            //convert single Set-Cookie:'s into individual ones, uses comma as a marker
            //a token in the cookie should start with a non-whitespace, a comma may not have a space after as the tokenizer marks it
            //note: expires contains a comma as part of the token (space after as well)
            //example Set-Cookie: name=value; expires=Fri, 12-Jun-2070 00:00:00 GMT; Path=/; Secure, name2=value

            string name = string.Empty;
            string value = string.Empty;
            Dictionary<string, string> props = new Dictionary<string, string>();
            string propname = string.Empty;
            string propvalue = string.Empty;

            int j = 0;
            ParseCookieState state = ParseCookieState.CookieName;
            for (int i = 0; i < setCookie.Length; i++)
            {
                // Only the first '=' ends the cookie name; once the state is CookieValue, further
                // '=' characters stay in the value.
                if (state == ParseCookieState.CookieName && setCookie[i] == '=')
                {
                    name = setCookie.Substring(j, i - j).Trim();
                    state = ParseCookieState.CookieValue;
                    j = i + 1;
                    continue;
                }
                if (state == ParseCookieState.PropertyName && setCookie[i] == '=')
                {
                    propname = setCookie.Substring(j, i - j).Trim();
                    state = ParseCookieState.PropertyValue;
                    j = i + 1;
                    continue;
                }
                // An attribute without '=', such as Secure or HttpOnly, is stored with an empty
                // value.
                if (state == ParseCookieState.PropertyName && setCookie[i] == ';')
                {
                    propname = setCookie.Substring(j, i - j).Trim();
                    props.Add(propname, "");
                    state = ParseCookieState.PropertyName;
                    j = i + 1;
                    continue;
                }
                // Moves into CookieDone without continue, so the block at the end emits the cookie
                // in this same iteration.
                if (state == ParseCookieState.PropertyName
                    && (setCookie[i] == ',' || i == setCookie.Length - 1))
                {
                    propname = setCookie.Substring(j, i - j).Trim();
                    props.Add(propname, "");
                    state = ParseCookieState.CookieDone;
                    j = i + 1;
                }

                if (state == ParseCookieState.CookieValue && setCookie[i] == ';')
                {
                    value = setCookie.Substring(j, i - j).Trim();
                    state = ParseCookieState.PropertyName;
                    j = i + 1;
                    continue;
                }
                if (state == ParseCookieState.CookieValue
                    && (setCookie[i] == ',' || i == setCookie.Length - 1))
                {
                    value = setCookie.Substring(j, i - j).Trim();
                    state = ParseCookieState.CookieDone;
                    j = i + 1;
                }

                if (state == ParseCookieState.PropertyValue && setCookie[i] == ';')
                {
                    propvalue = setCookie.Substring(j, i - j).Trim();
                    props.Add(propname, propvalue);
                    state = ParseCookieState.PropertyName;
                    j = i + 1;
                    continue;
                }
                // A comma ends an Expires value only after at least four characters. In the
                // example above, the comma after Fri comes 3 characters after '=', so it stays in
                // the date, and the comma after Secure ends the cookie.
                if (state == ParseCookieState.PropertyValue
                    && ((setCookie[i] == ','
                        && (propname.ToLower() != "expires" || i - j >= 4))
                        || i == setCookie.Length - 1))
                {
                    propvalue = setCookie.Substring(j, i - j).Trim();
                    props.Add(propname, propvalue);
                    state = ParseCookieState.CookieDone;
                    j = i + 1;
                }

                if (state == ParseCookieState.CookieDone)
                {
                    Cookie cookie = null;
                    try
                    {
                        // Attribute names are matched ignoring case; any not listed below are
                        // ignored.
                        cookie = new Cookie(name, value);
                        foreach (KeyValuePair<string, string> p in props)
                        {
                            switch (p.Key.ToLower())
                            {
                                case "path":
                                    cookie.Path = p.Value;
                                    break;
                                case "secure":
                                    cookie.Secure = true;
                                    break;
                                case "httponly":
                                    cookie.HttpOnly = true;
                                    break;
                                case "domain":
                                    // The leading dot is removed; a cookie with no Domain
                                    // attribute gets the response host below.
                                    cookie.Domain = p.Value.TrimStart('.');
                                    break;
                                case "expires":
                                    // Parsed with the current culture. If this or any setter
                                    // throws, the catch keeps the cookie built so far, skipping
                                    // the remaining attributes and the host default; only a
                                    // failing Cookie constructor drops the cookie.
                                    cookie.Expires = DateTime.Parse(p.Value);
                                    break;
                            }
                        }
                        if (string.IsNullOrEmpty(cookie.Domain))
                            cookie.Domain = host;
                    }
                    catch { }
                    if (cookie != null) yield return cookie;

                    // Attributes are cleared for the next cookie; j already points past the
                    // terminating comma.
                    props.Clear();
                    state = ParseCookieState.CookieName;
                    continue;
                }
            }
        }
    }
}
