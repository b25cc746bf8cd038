// Stands in for the token endpoint of the cloud service (see Program.cs): a minimal HTTPS server
// that answers POST /oauth/token with grant_type=vda_sso and sso_handle=HANDLE with a token issued
// by the cloud client stand-in, or with an OAuth error; GET /server/status answers that the service is up.
using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.IO;
using System.Net;
using System.Net.Security;
using System.Net.Sockets;
using System.Security.Authentication;
using System.Security.Cryptography.X509Certificates;
using System.Text;
using System.Text.RegularExpressions;
using System.Threading;
using System.Threading.Tasks;
using System.Web;
using Newtonsoft.Json;
using ShareFile.Api.Client;
using ShareFile.Api.Client.Security.Authentication.OAuth2;

namespace VdaTokenEndpoint
{
    /// <summary>
    /// Serves one request per connection and then closes it, accepting only TLS 1.2 and asking for
    /// no client certificate. Unlike a general HTTP server, it reads a request body only by
    /// Content-Length, so a chunked body is read as empty. It refuses a request head longer than 64
    /// KiB. A request that fails in TLS or parsing gets no response at all: the connection is
    /// closed and the error is printed.
    /// </summary>
    public class TokenEndpointServer
    {
        public const string TokenPath = "/oauth/token";
        /// <summary>The service status the add-in's connection check asks for (https://secure.{control plane}/server/status).</summary>
        public const string StatusPath = "/server/status";
        public const string GrantType = "vda_sso";
        public static readonly string DefaultPfxPath =
            Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.UserProfile), ".mitero-vda-sso", "endpoint.pfx");
        public const string DefaultPfxPassword = "vda-sso";

        /// <summary>
        /// A handle is 32 to 256 characters of letters, digits, '-' and '_'.
        /// </summary>
        static readonly Regex HandleFormat = new Regex("^[A-Za-z0-9_-]{32,256}$");

        readonly X509Certificate2 certificate;
        TcpListener listener;

        public TokenEndpointServer(X509Certificate2 certificate)
        {
            this.certificate = certificate;
        }

        /// <summary>
        /// Starts listening; port 0 takes a free port. Returns the port.
        /// </summary>
        public int Start(IPAddress address, int port)
        {
            listener = new TcpListener(address, port);
            listener.Start();
            new Thread(AcceptLoop) { IsBackground = true }.Start();
            return ((IPEndPoint)listener.LocalEndpoint).Port;
        }

        public void Stop() => listener.Stop();

        void AcceptLoop()
        {
            while (true)
            {
                TcpClient client;
                try { client = listener.AcceptTcpClient(); }
                catch (Exception) { return; }
                Task.Run(() => Serve(client));
            }
        }

        void Serve(TcpClient client)
        {
            using (client)
            {
                try
                {
                    using (var ssl = new SslStream(client.GetStream()))
                    {
                        ssl.AuthenticateAsServer(certificate, false, SslProtocols.Tls12, false);
                        var (status, body) = Answer(ssl);
                        byte[] bytes = Encoding.UTF8.GetBytes(body);
                        string head = $"HTTP/1.1 {status} {(HttpStatusCode)status}\r\nContent-Type: application/json; charset=utf-8\r\n" +
                                      $"Content-Length: {bytes.Length}\r\nCache-Control: no-store\r\nConnection: close\r\n\r\n";
                        ssl.Write(Encoding.ASCII.GetBytes(head));
                        ssl.Write(bytes);
                        ssl.Flush();
                    }
                }
                catch (Exception ex)
                {
                    Console.Error.WriteLine($"connection failed: {ex.Message}");
                }
            }
        }

        (int, string) Answer(Stream stream)
        {
            string[] head = ReadHead(stream).Split(new[] { "\r\n" }, StringSplitOptions.None);
            string[] requestLine = head[0].Split(' ');
            var headers = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);
            for (int i = 1; i < head.Length; i++)
            {
                int colon = head[i].IndexOf(':');
                if (colon > 0)
                    headers[head[i].Substring(0, colon).Trim()] = head[i].Substring(colon + 1).Trim();
            }

            int length = headers.TryGetValue("Content-Length", out string l) ? int.Parse(l) : 0;
            string body = Encoding.UTF8.GetString(ReadExactly(stream, length));
            var result = Answer(requestLine.Length > 1 ? requestLine[0] : "", requestLine.Length > 1 ? requestLine[1] : "",
                                headers.TryGetValue("Host", out string host) ? host : "", HttpUtility.ParseQueryString(body));
            Console.WriteLine($"{head[0]} -> {result.Item1}");
            return result;
        }

        static (int, string) Answer(string method, string path, string host, NameValueCollection form)
        {
            if (path == StatusPath && method == "GET")
                return (200, "ShareFile");
            if (path != TokenPath)
                return Error(404, "invalid_request", "Unknown path.");
            if (method != "POST")
                return Error(405, "invalid_request", "Use POST.");
            if (string.IsNullOrEmpty(form["grant_type"]) || string.IsNullOrEmpty(form["sso_handle"]))
                return Error(400, "invalid_request", "grant_type and sso_handle are required.");
            if (form["grant_type"] != GrantType)
                return Error(400, "unsupported_grant_type", $"Only {GrantType} is supported.");
            if (!HandleFormat.IsMatch(form["sso_handle"]))
                return Error(401, "invalid_grant", "The SSO handle is not valid.");

            // The account is named by the host the client called: subdomain.controlplane[:port].
            int dot = host.IndexOf('.');
            if (dot <= 0)
                return Error(400, "invalid_request", "The host names no account.");
            string subdomain = host.Substring(0, dot);
            string controlPlane = host.Substring(dot + 1);

            // The token is issued and recorded by the cloud stand-in (store named by MITERO_CLOUD_ROOT),
            // so the cloud client accepts it afterwards.
            var client = new ShareFileClient($"https://{host}/sf/v3");
            OAuthToken token = new OAuthService(client, form["client_id"], form["client_secret"]).ExchangeAuthorizationCodeAsync(
                new OAuthAuthorizationCode { Code = form["sso_handle"], Subdomain = subdomain, ApiControlPlane = controlPlane, ApplicationControlPlane = controlPlane })
                .GetAwaiter().GetResult();

            return (200, JsonConvert.SerializeObject(new Dictionary<string, object>
            {
                ["access_token"] = token.AccessToken,
                ["refresh_token"] = token.RefreshToken,
                ["token_type"] = token.TokenType,
                ["expires_in"] = token.ExpiresIn,
                ["subdomain"] = token.Subdomain,
                ["apicp"] = token.ApiControlPlane,
                ["appcp"] = token.ApplicationControlPlane
            }));
        }

        static (int, string) Error(int status, string error, string description) =>
            (status, JsonConvert.SerializeObject(new Dictionary<string, string> { ["error"] = error, ["error_description"] = description }));

        static string ReadHead(Stream stream)
        {
            var head = new StringBuilder();
            while (!head.ToString().EndsWith("\r\n\r\n"))
            {
                int b = stream.ReadByte();
                if (b < 0 || head.Length > 65536)
                    throw new IOException("Incomplete request head.");
                head.Append((char)b);
            }
            return head.ToString(0, head.Length - 4);
        }

        static byte[] ReadExactly(Stream stream, int count)
        {
            var buffer = new byte[count];
            for (int read = 0, n; read < count; read += n)
                if ((n = stream.Read(buffer, read, count - read)) <= 0)
                    throw new IOException("Incomplete request body.");
            return buffer;
        }
    }
}
