// Stands in for the token endpoint of the cloud service that exchanges a virtual desktop
// session's SSO handle for an OAuth token. Listens on 127.0.0.1 with TLS until Enter or Ctrl+C.
using System;
using System.IO;
using System.Net;
using System.Security.Cryptography.X509Certificates;
using System.Threading;

namespace VdaTokenEndpoint
{
    public static class Program
    {
        /// <summary>
        /// Arguments: port [pfx-file [pfx-password]]. The PFX defaults to the one start.sh makes.
        /// </summary>
        public static int Main(string[] args)
        {
            if (args.Length < 1 || !int.TryParse(args[0], out int port))
            {
                Console.Error.WriteLine("usage: VdaTokenEndpoint.exe PORT [PFX-FILE [PFX-PASSWORD]]");
                return 2;
            }

            string pfx = args.Length > 1 ? args[1] : TokenEndpointServer.DefaultPfxPath;
            string password = args.Length > 2 ? args[2] : TokenEndpointServer.DefaultPfxPassword;
            var server = new TokenEndpointServer(new X509Certificate2(pfx, password));
            port = server.Start(IPAddress.Loopback, port);
            Console.WriteLine($"VDA token endpoint listening on https://127.0.0.1:{port}/oauth/token");

            var stop = new ManualResetEventSlim();
            Console.CancelKeyPress += (s, e) => { e.Cancel = true; stop.Set(); };
            // Without a console (started in the background) stdin is at its end at once: then wait for a signal.
            new Thread(() => { if (Console.In.ReadLine() != null) stop.Set(); }) { IsBackground = true }.Start();
            stop.Wait();
            server.Stop();
            return 0;
        }
    }
}
