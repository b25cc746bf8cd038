using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Text;

// The SAML sign-in calls these without importing Mitero.Extensions.
namespace Mitero.Services
{
    public static class WebRequestExtensions
    {
        /// <summary>
        /// Turns the request into a form post carrying the fields (a field with several values is
        /// sent once per value) and writes the body.
        /// </summary>
        public static void AddPostData(this HttpWebRequest request, IDictionary<string, List<string>> data)
        {
            var body = string.Join("&", data.SelectMany(field => field.Value.Select(value =>
                WebUtility.UrlEncode(field.Key) + "=" + WebUtility.UrlEncode(value ?? string.Empty))));
            var bytes = Encoding.UTF8.GetBytes(body);

            request.Method = "POST";
            request.ContentType = "application/x-www-form-urlencoded";
            request.ContentLength = bytes.Length;
            using (var stream = request.GetRequestStream())
            {
                stream.Write(bytes, 0, bytes.Length);
            }
        }

        /// <summary>
        /// Reads the whole response body as text, in the character set the response names
        /// in its Content-Type
        /// (UTF-8 when it names none or an unknown one).
        /// </summary>
        public static string GetBody(this WebResponse response)
        {
            var encoding = Encoding.UTF8;
            var contentType = response.ContentType ?? string.Empty;
            var charsetAt = contentType.IndexOf("charset=", System.StringComparison.OrdinalIgnoreCase);
            if (charsetAt >= 0)
            {
                try
                {
                    encoding = Encoding.GetEncoding(contentType.Substring(charsetAt + 8).Split(';')[0].Trim().Trim('"'));
                }
                catch (System.ArgumentException)
                {
                }
            }

            using (var stream = response.GetResponseStream())
            {
                if (stream == null)
                {
                    return string.Empty;
                }

                using (var reader = new StreamReader(stream, encoding))
                {
                    return reader.ReadToEnd();
                }
            }
        }
    }
}
