/*
 * Each test copies the built service executable and GarnoDexCommon.dll into a fresh temporary
 * folder, writes a config with its own port and trace level, starts the host and then polls the
 * GarnoDex log under that folder. One test sends plain, tunnel and failing requests through the
 * proxy to a loopback echo target. The other starts the service on a port that is already bound
 * and checks what the failed start logs. Dispose stops the host and deletes the folder.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;
using Dratavo.ERG.WindowsServiceHost;
using Xunit;

namespace Tests
{
    /// <summary>
    /// Starts a copy of the service under mono-service, the way the README does, with its own
    /// settings, log folder and registry.
    /// </summary>
    public class ServiceTests : IDisposable
    {
        /// <summary>
        /// xUnit creates a new instance for each test, so each test gets its own folder for
        /// settings, lock file, registry and log.
        /// </summary>
        private readonly string root = Path.Combine(Path.GetTempPath(), "erg-" + Guid.NewGuid().ToString("N"));
        private Process host;

        public void Dispose()
        {
            // WaitForExit runs either way, so the process has stopped before its folder is
            // deleted.
            if (!host.HasExited)
            {
                host.Kill();
            }

            host.WaitForExit();
            Directory.Delete(root, true);
        }

        private void StartService(int port, string traceLevel)
        {
            string bin = Path.GetDirectoryName(typeof(Service).Assembly.Location);
            Directory.CreateDirectory(root);
            foreach (string file in new[] { "DratavoERGWindowsServiceHost.exe", "GarnoDexCommon.dll" })
            {
                File.Copy(Path.Combine(bin, file), Path.Combine(root, file));
            }

            // ConfigurationReader opens the config next to the executable's own location, so this
            // copy is the one the service reads.
            File.WriteAllText(Path.Combine(root, "DratavoERGWindowsServiceHost.exe.config"), string.Format(
                "<configuration><appSettings><add key=\"IpAddress\" value=\"127.0.0.1\" /><add key=\"Port\" value=\"{0}\" />"
                + "<add key=\"TraceLevel\" value=\"{1}\" /></appSettings></configuration>", port, traceLevel));
            // --no-daemon keeps mono-service in the foreground so host is the service process
            // itself, and -l puts its lock file inside the test folder.
            var start = new ProcessStartInfo("mono-service", "--no-daemon -l:" + Path.Combine(root, "erg.lock") + " " + Path.Combine(root, "DratavoERGWindowsServiceHost.exe"))
            {
                UseShellExecute = false
            };
            start.EnvironmentVariables["MONO_IOMAP"] = "all";
            // The log lands under this folder, which is where WaitForLog looks for
            // DRATAVO/GarnoDex.log.
            start.EnvironmentVariables["PROGRAMDATA"] = root;
            start.EnvironmentVariables["MONO_REGISTRY_PATH"] = Path.Combine(root, "registry");
            host = Process.Start(start);
        }

        private string WaitForLog(string text)
        {
            string log = string.Empty;
            // Polls up to 300 times at 100 ms, about 30 seconds. A missing or locked log throws
            // IOException and is simply read again on the next pass.
            for (int i = 0; i < 300 && !log.Contains(text); i++)
            {
                Thread.Sleep(100);
                try
                {
                    log = File.ReadAllText(Path.Combine(root, "DRATAVO", "GarnoDex.log"));
                }
                catch (IOException)
                {
                }
            }

            // If the text never appears, the assertion fails and shows the last log read.
            Assert.Contains(text, log);
            return log;
        }

        private static int FreePort()
        {
            // Port 0 lets the system pick a free port; stopping the listener leaves that port free
            // for the service to bind.
            var listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            int port = ((IPEndPoint)listener.LocalEndpoint).Port;
            listener.Stop();
            return port;
        }

        /// <summary>
        /// A target server on loopback that answers each request with the request head it got
        /// </summary>
        private static int StartTarget()
        {
            // The echo target reads only up to the empty line, so a request body is ignored; its
            // reply body is the head it got, with Content-Length equal to its length in ASCII
            // bytes.
            var listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            new Thread(() =>
            {
                while (true)
                {
                    // Connections are served one at a time, and disposing the client after the
                    // reply closes it, which ends the proxy's relay.
                    using (TcpClient client = listener.AcceptTcpClient())
                    {
                        var reader = new StreamReader(client.GetStream(), Encoding.ASCII);
                        var head = new StringBuilder();
                        for (string line = reader.ReadLine(); !string.IsNullOrEmpty(line); line = reader.ReadLine())
                        {
                            head.Append(line + "\r\n");
                        }

                        byte[] reply = Encoding.ASCII.GetBytes("HTTP/1.1 200 OK\r\nContent-Length: " + head.Length + "\r\n\r\n" + head);
                        client.GetStream().Write(reply, 0, reply.Length);
                    }
                }
            }) { IsBackground = true }.Start();
            return ((IPEndPoint)listener.LocalEndpoint).Port;
        }

        private static string Exchange(int port, string request)
        {
            using (var client = new TcpClient("127.0.0.1", port))
            {
                byte[] bytes = Encoding.ASCII.GetBytes(request);
                client.GetStream().Write(bytes, 0, bytes.Length);
                // ReadToEnd returns only when the proxy closes the connection, so every exchange
                // must end with a close.
                return new StreamReader(client.GetStream(), Encoding.ASCII).ReadToEnd();
            }
        }

        [Fact]
        public void ProxyPassesRequestsOnTunnelsAndAnswersErrors()
        {
            int target = StartTarget();
            int proxy = FreePort();
            StartService(proxy, "Info");
            // Waiting for the Listening line makes sure the listener is bound before the first
            // request is sent.
            WaitForLog("Listening on 127.0.0.1:" + proxy);

            string reply = Exchange(proxy, "GET http://127.0.0.1:" + target + "/page?q=1 HTTP/1.1\r\nHost: 127.0.0.1\r\nProxy-Connection: keep-alive\r\n\r\n");
            Assert.StartsWith("HTTP/1.1 200 OK\r\n", reply);
            // The echoed head shows the URI in origin form, Proxy-Connection gone and Connection:
            // close added.
            Assert.EndsWith("\r\n\r\nGET /page?q=1 HTTP/1.1\r\nHost: 127.0.0.1\r\nConnection: close\r\n", reply);

            // The tunneled GET goes out in the same write as the CONNECT head; it sits in the
            // proxy's buffered stream after the head and must still reach the target.
            string tunnel = Exchange(proxy, "CONNECT 127.0.0.1:" + target + " HTTP/1.1\r\nHost: 127.0.0.1\r\n\r\nGET /tunnel HTTP/1.1\r\n\r\n");
            Assert.StartsWith("HTTP/1.1 200 Connection established\r\n\r\nHTTP/1.1 200 OK\r\n", tunnel);
            Assert.EndsWith("\r\n\r\nGET /tunnel HTTP/1.1\r\n", tunnel);

            // A second FreePort gives a port that nothing listens on, so connecting to it fails.
            Assert.StartsWith("HTTP/1.1 502 Bad Gateway\r\n", Exchange(proxy, "GET http://127.0.0.1:" + FreePort() + "/ HTTP/1.1\r\n\r\n"));
            Assert.StartsWith("HTTP/1.1 400 Bad Request\r\n", Exchange(proxy, "GET /no-host HTTP/1.1\r\n\r\n"));
            string log = WaitForLog("Bad request: GET /no-host HTTP/1.1");
            Assert.Contains(" : Surf : Warning : ProxyConnection : Bad gateway: 127.0.0.1:", log);
            // At trace level Info, the Verbose entry and exit lines are left out.
            Assert.DoesNotContain("Leaving", log);
        }

        [Fact]
        public void TakenPortFailsTheStartWithTheSocketErrorInTheLog()
        {
            var taken = new TcpListener(IPAddress.Loopback, 0);
            taken.Start();
            try
            {
                // Verbose makes the service write its entry and exit lines, so the log shows that
                // StartServer returned after the bind failed.
                StartService(((IPEndPoint)taken.LocalEndpoint).Port, "Verbose");

                string log = WaitForLog("Leaving Service.StartServer");
                Assert.Contains(" : Surf : Error : System.Net.Sockets.SocketException : ", log);
                // Verbose lines are written with Information severity.
                Assert.Contains(" : Surf : Information : Leaving Service.LogInEvenViewr", log);
                Assert.DoesNotContain("Listening on", log);
            }
            finally
            {
                // Stopped in finally so the port is released even when an assertion fails.
                taken.Stop();
            }
        }
    }
}
