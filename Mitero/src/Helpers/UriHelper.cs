/*
 * Extracts a share id from an API share URI or a share link URL using two anchored patterns. When
 * neither pattern matches, it falls back to the text after the last slash or hyphen.
 */
using System.Text.RegularExpressions;

namespace Mitero.Helpers
{
    public static class UriHelper
    {
        private const string ShareApiUriPattern = @"^https:\/\/[^\/]+?\.[^\/]+?\.[^\/]+?\/sf\/v3\/Shares\(([a-zA-Z0-9-]+?)\)$";
        private const string ShareLinkUrlPattern = @"^https:\/\/[^\/]+?\.[^\/]+?\.[^\/]+?\/da?(?:\/|-)([a-zA-Z0-9-]+?)$";

        private static readonly Regex ShareApiUriRegex = new Regex(ShareApiUriPattern, RegexOptions.Compiled | RegexOptions.Singleline);
        private static readonly Regex ShareLinkUrlRegex = new Regex(ShareLinkUrlPattern, RegexOptions.Compiled | RegexOptions.Singleline);

        public static string ExtractShareIdFromUrl(string url)
        {
            if (ShareApiUriRegex.IsMatch(url))
            {
                var match = ShareApiUriRegex.Match(url);
                if (match.Groups.Count > 1)
                    return match.Groups[1].Value;
            }
            else if (ShareLinkUrlRegex.IsMatch(url))
            {
                var match = ShareLinkUrlRegex.Match(url);
                if (match.Groups.Count > 1)
                    return match.Groups[1].Value;
            }

            // Fallback: in "abc/x-12" the last '-' comes after the last '/', so "12" is returned.
            // A string with neither character returns whole, because both indexes are -1.
            if (url.LastIndexOf('/') <= url.LastIndexOf('-'))
                return url.Substring(url.LastIndexOf('-') + 1);
            return url.Substring(url.LastIndexOf('/') + 1);
        }
    }
}
