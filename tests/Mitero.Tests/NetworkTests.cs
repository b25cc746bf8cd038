/*
 * Tests proxy selection from a saved settings file made of Key=Value lines.
 * ProxyConfiguration.SavedConfigPath is static, so the constructor points it at a fresh temporary
 * file for each test, and Dispose restores the old path and deletes the file. ProxyFactory builds
 * proxies from that file and uses the network status object to decide when to rebuild.
 * HttpWebRequestFactory is checked by sending a real request to a local listener named as the
 * proxy.
 */
using System;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Threading.Tasks;
using JalvaRa.Network;
using Xunit;

namespace Mitero.Tests
{
    public class NetworkTests : IDisposable
    {
        private static readonly Uri Destination = new Uri("http://cloud.example.com/files");
        private readonly string savedPath = ProxyConfiguration.SavedConfigPath;
        private readonly string file = Path.GetTempFileName();

        /// <summary>
        /// xUnit makes a new instance for each test, so every test gets its own file and puts the
        /// old path back afterwards.
        /// </summary>
        public NetworkTests() => ProxyConfiguration.SavedConfigPath = file;

        public void Dispose()
        {
            ProxyConfiguration.SavedConfigPath = savedPath;
            File.Delete(file);
        }

        private class Network : INetworkStatusManager
        {
            public bool IsTrustedActiveDirectoryNetworkAvailable => true;
            /// <summary>
            /// Settable so a test can change the id and so look like another network.
            /// </summary>
            public Guid? CurrentNetworkId { get; set; } = Guid.NewGuid();
        }

        [Fact]
        public void GetProxyGivesTheSavedManualProxyExceptForItsBypassList()
        {
            // Bypass entries are split by semicolons; "<local>" covers plain host names without a
            // dot, such as printer below.
            File.WriteAllText(file, "Mode=manual\nAddress=127.0.0.1:3128\nBypass=*.intranet.example; <local>\n");
            var proxy = new ProxyFactory(new Network()).GetProxy();
            Assert.Equal(new Uri("http://127.0.0.1:3128/"), proxy.GetProxy(Destination));
            Assert.True(proxy.IsBypassed(new Uri("http://files.intranet.example/a")));
            Assert.True(proxy.IsBypassed(new Uri("http://printer/")));
            // The pattern "*.intranet.example" must match the end of the host, so
            // intranet.example.com still goes through the proxy.
            Assert.False(proxy.IsBypassed(new Uri("http://intranet.example.com/a")));
        }

        [Theory]
        [InlineData(true)]
        [InlineData(false)]
        public void ProxyIsRebuiltOnlyWhenResetIsOnAndTheNetworkChanged(bool reset)
        {
            File.WriteAllText(file, $"Mode=manual\nAddress=127.0.0.1:1001\nResetOnNetworkChange={reset}\n");
            var network = new Network();
            var factory = new ProxyFactory(network);
            var first = factory.GetProxy();
            File.WriteAllText(file, $"Mode=manual\nAddress=127.0.0.1:1002\nResetOnNetworkChange={reset}\n");
            // Changing the file alone does not rebuild: the cached proxy comes back while the
            // network id stays the same.
            Assert.Same(first, factory.GetProxy());
            network.CurrentNetworkId = Guid.NewGuid();
            // After the id changes, reset true reads the new port 1002, while reset false keeps
            // the first proxy on 1001.
            Assert.Equal(reset ? 1002 : 1001, factory.GetProxy().GetProxy(Destination).Port);
        }

        [Fact]
        public async Task CreatedRequestGoesThroughTheSavedProxy()
        {
            // Port 0 lets the system pick a free port, which is then written into the file as the
            // proxy address.
            var listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            File.WriteAllText(file, $"Mode=manual\nAddress=127.0.0.1:{((IPEndPoint)listener.LocalEndpoint).Port}\n");
            var received = Task.Run(() =>
            {
                using (var client = listener.AcceptTcpClient())
                using (var stream = client.GetStream())
                {
                    var reader = new StreamReader(stream);
                    var requestLine = reader.ReadLine();
                    // Skips headers up to the blank line that ends them, so the reply is sent only
                    // after the whole request head has arrived.
                    while (!string.IsNullOrEmpty(reader.ReadLine())) { }
                    // Content-Length and Connection: close let the client read "ok" and finish
                    // without waiting for more data.
                    var answer = System.Text.Encoding.ASCII.GetBytes("HTTP/1.1 200 OK\r\nContent-Length: 2\r\nConnection: close\r\n\r\nok");
                    stream.Write(answer, 0, answer.Length);
                    return requestLine;
                }
            });
            try
            {
                var request = HttpWebRequestFactory.CreateWebRequest(Destination.ToString(), null, false);
                using (var response = request.GetResponse())
                using (var reader = new StreamReader(response.GetResponseStream()))
                {
                    Assert.Equal("ok", reader.ReadToEnd());
                }
                // A request sent to a proxy names the absolute destination in its request line,
                // which shows it went through the listener as a proxy.
                Assert.Equal("GET " + Destination + " HTTP/1.1", await received);
            }
            finally
            {
                // Stopping in finally frees the port even when an assert fails.
                listener.Stop();
            }
        }

        [Theory]
        [InlineData(null)]
        [InlineData("Mode=manual\nAddress=127.0.0.1:3128\nnot a setting\n")]
        [InlineData("Mode=sometimes\nAddress=127.0.0.1:3128\n")]
        [InlineData("Mode=manual\n")]
        public void MissingOrBrokenFileGivesTheSystemProxy(string content)
        {
            if (content == null)
            {
                File.Delete(file);
            }
            else
            {
                File.WriteAllText(file, content);
            }
            // Each row is one of four cases: no file, an unknown line, an unknown mode, or manual
            // mode without an address. All must fall back to the system proxy's choice for the
            // destination.
            var proxy = new ProxyConfiguration().GetProxyFromSavedConfig();
            Assert.Equal(WebRequest.GetSystemWebProxy().GetProxy(Destination), proxy.GetProxy(Destination));
        }
    }
}
