/*
 * Serves one accepted proxy client from start to end on the calling thread. Serve reads the
 * request head through a buffered wrapper and checks the request line. It then connects to the
 * target host and either confirms a CONNECT tunnel and relays both directions, or rewrites an
 * absolute-URI request to origin form and relays the reply back. ReadHead, Relay and Reply are its
 * helpers, and the one encoding chosen in the constructor both decodes the head and encodes
 * everything the proxy writes.
 */
namespace Dratavo.ERG.Server.Implementation
{
    using System;
    using System.IO;
    using System.Linq;
    using System.Net.Sockets;
    using System.Text;
    using System.Threading.Tasks;
    using Dratavo.Diagnostics;

    /// <summary>
    /// Serves one client of the proxy: a CONNECT tunnel, or one request with an absolute URI that
    /// is passed on to its host.
    /// </summary>
    public class ProxyConnection
    {
        /// <summary>
        /// Owned by this object: Serve disposes it when it returns, on every path.
        /// </summary>
        private readonly TcpClient client;
        private readonly IProgramTrace logger;
        private readonly Encoding encoding;

        public ProxyConnection(TcpClient client, IProgramTrace logger, bool forceUtf8)
        {
            this.client = client;
            this.logger = logger;
            // Latin-1 maps each byte 0-255 to one char and back, so header bytes are passed on to
            // the target as they came.
            this.encoding = forceUtf8 ? Encoding.UTF8 : Encoding.GetEncoding("ISO-8859-1");
        }

        /// <summary>
        /// Reads the request head, connects to the target and relays until the connection ends
        /// </summary>
        public void Serve()
        {
            using (this.client)
            {
                try
                {
                    NetworkStream clientStream = this.client.GetStream();
                    // ReadHead takes one byte per call; the buffer keeps those calls off the
                    // socket, and any bytes it has read past the head stay inside it, so later
                    // relays read from clientReader, not clientStream.
                    var clientReader = new BufferedStream(clientStream);
                    string[] head = this.ReadHead(clientReader);
                    string[] requestLine = head == null ? new string[0] : head[0].Split(' ');
                    Uri uri = null;
                    bool isConnect = requestLine.Length == 3 && requestLine[0] == "CONNECT";
                    // A closed client (null head), a line without exactly three parts, or a
                    // non-CONNECT target that isn't an absolute http URI, such as "GET /no-host
                    // HTTP/1.1", all get 400.
                    if (requestLine.Length != 3
                        || !Uri.TryCreate(isConnect ? "tcp://" + requestLine[1] : requestLine[1], UriKind.Absolute, out uri)
                        || (isConnect ? uri.IsDefaultPort : uri.Scheme != Uri.UriSchemeHttp))
                    {
                        this.logger.Write(TraceLevel.Warning, "ProxyConnection", "Bad request: " + (head == null ? string.Empty : head[0]));
                        this.Reply(clientStream, "400 Bad Request");
                        return;
                    }

                    TcpClient target = new TcpClient();
                    try
                    {
                        // Any SocketException here, such as a refused port, answers 502 instead of
                        // reaching the outer catch.
                        target.Connect(uri.Host, uri.Port);
                    }
                    catch (SocketException ex)
                    {
                        this.logger.Write(TraceLevel.Warning, "ProxyConnection", "Bad gateway: " + uri.Authority + " : " + ex.Message);
                        this.Reply(clientStream, "502 Bad Gateway");
                        return;
                    }

                    using (target)
                    {
                        NetworkStream targetStream = target.GetStream();
                        if (isConnect)
                        {
                            this.Reply(clientStream, "200 Connection established");
                            // WaitAny returns once either direction ends; leaving the usings then
                            // closes both sockets, and the other relay's copy ends with an
                            // exception that Relay swallows.
                            Task.WaitAny(Relay(clientReader, targetStream), Relay(targetStream, clientStream));
                            return;
                        }

                        var request = new StringBuilder(requestLine[0] + " " + uri.PathAndQuery + " " + requestLine[2] + "\r\n");
                        foreach (string header in head.Skip(1).Where(line => !line.StartsWith("Proxy-Connection:", StringComparison.OrdinalIgnoreCase)
                            && !line.StartsWith("Connection:", StringComparison.OrdinalIgnoreCase)))
                        {
                            request.Append(header + "\r\n");
                        }

                        // The client's Connection and Proxy-Connection headers were dropped above;
                        // Connection: close makes the target end the connection after its reply,
                        // which ends the relay awaited below.
                        byte[] requestHead = this.encoding.GetBytes(request.Append("Connection: close\r\n\r\n").ToString());
                        targetStream.Write(requestHead, 0, requestHead.Length);
                        // Any request body is copied in the background while the wait below
                        // follows the reply.
                        Relay(clientReader, targetStream);
                        // Another exception inside the copy faults the task, and Wait rethrows it
                        // as an AggregateException into the catch below.
                        Relay(targetStream, clientStream).Wait();
                    }
                }
                catch (Exception ex)
                {
                    // Only the message is traced, at Error.
                    this.logger.Write(TraceLevel.Error, "ProxyConnection", ex.Message);
                }
            }
        }

        /// <summary>
        /// Copies one stream into another until the first one ends or either is closed
        /// </summary>
        private static Task Relay(Stream from, Stream to)
        {
            // Runs on a pool thread. IOException and ObjectDisposedException are the normal end of
            // a copy when either side or the other relay closes a stream.
            return Task.Run(() =>
            {
                try
                {
                    from.CopyTo(to);
                }
                catch (IOException)
                {
                }
                catch (ObjectDisposedException)
                {
                }
            });
        }

        /// <summary>
        /// Reads the request line and headers up to the empty line, or null when the client
        /// closes first. Bytes after the head stay in the buffered stream.
        /// </summary>
        private string[] ReadHead(Stream stream)
        {
            var bytes = new MemoryStream();
            // Stops as soon as the last four bytes decode to CRLF CRLF; GetBuffer avoids copying
            // the buffer on every byte.
            while (bytes.Length < 4 || !this.encoding.GetString(bytes.GetBuffer(), (int)bytes.Length - 4, 4).Equals("\r\n\r\n"))
            {
                int next = stream.ReadByte();
                if (next < 0)
                {
                    return null;
                }

                bytes.WriteByte((byte)next);
            }

            // Drops the closing CRLF CRLF and splits the rest into lines, so "GET /
            // HTTP/1.1\r\nHost: a\r\n\r\n" becomes ["GET / HTTP/1.1", "Host: a"].
            return this.encoding.GetString(bytes.ToArray(), 0, (int)bytes.Length - 4).Split(new[] { "\r\n" }, StringSplitOptions.None);
        }

        private void Reply(Stream stream, string status)
        {
            // A 502 reply reads "HTTP/1.1 502 Bad Gateway\r\nContent-Length: 0\r\nConnection:
            // close\r\n\r\n". The 200 reply has no headers, since tunnel bytes follow it at once.
            byte[] reply = this.encoding.GetBytes("HTTP/1.1 " + status + "\r\n" + (status.StartsWith("200") ? string.Empty : "Content-Length: 0\r\nConnection: close\r\n") + "\r\n");
            stream.Write(reply, 0, reply.Length);
        }
    }
}
