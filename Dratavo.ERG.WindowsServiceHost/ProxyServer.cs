namespace Dratavo.ERG.Server.Server
{
    using System.Net;
    using System.Net.Sockets;
    using System.Threading;
    using Dratavo.Diagnostics;
    using Dratavo.ERG.Server.Configuration;
    using Dratavo.ERG.Server.Implementation;

    /// <summary>
    /// HTTP proxy that listens on one address and serves each client connection on its own
    /// thread pool item.
    /// </summary>
    public class ProxyServer
    {
        private readonly IProgramTrace logger;

        private TcpListener listener;

        public ProxyServer(IProgramTrace logger)
        {
            this.logger = logger;
        }

        /// <summary>
        /// Request heads are read as UTF-8 when set, else as Latin-1
        /// </summary>
        public bool ForceUtf8 { get; set; }

        /// <summary>
        /// Binds the listener and returns, accepting clients in the background. A failed bind
        /// throws its SocketException to the caller.
        /// </summary>
        public void Start(int port, IPAddress ip, ConfigurationReader config)
        {
            this.listener = new TcpListener(ip, port);
            this.listener.Start();
            this.logger.Write(TraceLevel.Info, "ProxyServer", "Listening on " + this.listener.LocalEndpoint);
            new Thread(this.AcceptClients) { IsBackground = true }.Start();
        }

        private void AcceptClients()
        {
            while (true)
            {
                var connection = new ProxyConnection(this.listener.AcceptTcpClient(), this.logger, this.ForceUtf8);
                ThreadPool.QueueUserWorkItem(state => connection.Serve());
            }
        }
    }
}
