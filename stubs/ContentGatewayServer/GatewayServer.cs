// Stand-in for the content gateway: listens on 127.0.0.1 only, one connection per accepted socket,
// and answers logons and requests from the data it holds (GatewayData).
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Threading;
using BriroVio.Middleware;
using BriroVio.Middleware.BrivaTec;
using BriroVio.Middleware.FieldTypes;
using BriroVio.Middleware.Protocols;
using BriroVio.Middleware.System;

namespace BriroVio.ContentGatewayServer
{
    public partial class GatewayServer
    {
        public const int ProtocolVersion = 9;

        private readonly TcpListener listener;
        private readonly List<Connection> connections = new List<Connection>();
        private int nextCookie = 1;

        public readonly GatewayData Data;

        /// <summary>
        /// Lines printed for what the clients report (monitor messages), for the console.
        /// </summary>
        public event Action<string> Report = Console.WriteLine;

        /// <summary>
        /// Whether plain TCP connections speak AMS rather than BMS.
        /// </summary>
        public readonly bool Ams;

        public GatewayServer(GatewayData data, int port, bool ams = false)
        {
            Data = data;
            Ams = ams;
            listener = new TcpListener(IPAddress.Loopback, port);
        }

        /// <summary>
        /// A connection speaks BMS or AMS, or it is an HTTP tunnel request (it starts with "GET ").
        /// </summary>
        private void Serve(TcpClient client)
        {
            NetworkStream stream = client.GetStream();
            byte[] start = new byte[4];
            int length = 0;
            try
            {
                do
                {
                    int read = stream.Read(start, length, start.Length - length);
                    if (read == 0)
                    {
                        client.Close();
                        return;
                    }
                    length += read;
                }
                while (length < start.Length && System.Text.Encoding.ASCII.GetString(start, 0, length) == "GET ".Substring(0, length));
            }
            catch (System.IO.IOException)
            {
                client.Close();
                return;
            }
            if (System.Text.Encoding.ASCII.GetString(start, 0, length) == "GET ")
            {
                Tunnel(client, stream);
                return;
            }
            Connection connection = new Connection(this, client, Ams);
            lock (connections)
            {
                connections.Add(connection);
            }
            connection.Receive(start, length);
            connection.Read();
        }

        public int Port
        {
            get { return ((IPEndPoint)listener.LocalEndpoint).Port; }
        }

        public void Start()
        {
            listener.Start();
            StartHeartbeats();
            Thread accept = new Thread(() =>
            {
                try
                {
                    while (true)
                    {
                        TcpClient client = listener.AcceptTcpClient();
                        Thread serve = new Thread(() =>
                        {
                            try
                            {
                                Serve(client);
                            }
                            catch (Exception exception)
                            {
                                // A connection that fails ends alone; the stand-in goes on.
                                Report("connection ended: " + exception.Message);
                                client.Close();
                            }
                        });
                        serve.IsBackground = true;
                        serve.Start();
                    }
                }
                catch (Exception exception) when (exception is SocketException || exception is ObjectDisposedException || exception is InvalidOperationException)
                {
                    // the listener was stopped
                }
            });
            accept.IsBackground = true;
            accept.Start();
        }

        public void Stop()
        {
            listener.Stop();
            if (heartbeatTimer != null)
            {
                heartbeatTimer.Dispose();
            }
            foreach (Connection connection in Connections())
            {
                connection.Close();
            }
        }

        internal List<Connection> Connections()
        {
            lock (connections)
            {
                return new List<Connection>(connections);
            }
        }

        internal uint NewCookie()
        {
            return (uint)Interlocked.Increment(ref nextCookie);
        }

        internal void Remove(Connection connection)
        {
            lock (connections)
            {
                connections.Remove(connection);
            }
        }

        /// <summary>
        /// A line typed on the console: "update table symbol id=value ...", "news symbol headline",
        /// "conflation ...", "token".
        /// </summary>
        public void Command(string line)
        {
            string[] words = line.Split(' ', StringSplitOptions.RemoveEmptyEntries);
            if (words.Length == 2 && words[0] == "drop")
            {
                foreach (Connection connection in Connections().Where(c => c.UserId == words[1]))
                {
                    connection.Close();
                }
            }
            if (words.Length >= 3 && words[0] == "news")
            {
                PublishNews(words);
            }
            if (words.Length >= 6 && words[0] == "conflation")
            {
                PublishConflation(words);
            }
            if (words.Length == 1 && words[0] == "token")
            {
                // The system-request token: each logged-on client sends it back.
                RequestId requestId = new RequestId(1);
                requestId.Attributes = RequestId.AttributeOn;
                foreach (Connection connection in Connections().Where(c => c.UserId != null))
                {
                    connection.Send(new HeapMessage(new byte[0], 0, requestId, MiddlewareMessageTypes.SystemRequestToken, false));
                }
            }
            if (words.Length >= 4 && words[0] == "update")
            {
                int table = int.Parse(words[1]);
                SortedDictionary<int, IFieldType> changed;
                lock (Data)
                {
                    changed = Data.Update(table, words[2], words, 3);
                }
                Publish(table, words[2], changed);
            }
        }

        /// <summary>
        /// Sends a record update to every connection subscribed to the record.
        /// </summary>
        public void Publish(int table, string symbol, IEnumerable<KeyValuePair<int, IFieldType>> fields)
        {
            MessageBuilder messageBuilder = new MessageBuilder();
            GatewayWriter.WriteRecordUpdate(messageBuilder, ProtocolVersion, 0, table, symbol, 1, fields);
            foreach (Connection connection in Connections())
            {
                if (connection.IsSubscribed(table, symbol))
                {
                    connection.Send(new HeapMessage(messageBuilder.Message, messageBuilder.Length, new RequestId(),
                        BriroVio.ContentPlatform.ContentGatewayApi.Common.RecordUpdate.MessageType, false));
                }
            }
        }

        /// <summary>
        /// One client connection: a read loop decoding BMS frames, and sends under a lock.
        /// </summary>
        internal partial class Connection : IProtocolCallback
        {
            private readonly GatewayServer server;
            private readonly TcpClient client;
            private readonly System.IO.Stream stream;
            private readonly IEncodingProtocol protocol;
            private readonly List<HeapMessage> messages = new List<HeapMessage>();
            internal string UserId;

            /// <summary>
            /// A connection whose messages are read from and written to the client's socket; an
            /// HTTP tunnel reads them from the tunnel's upstream requests instead.
            /// </summary>
            internal Connection(GatewayServer server, TcpClient client, bool ams)
            {
                this.server = server;
                this.client = client;
                stream = client.GetStream();
                protocol = ams ? new AMSProtocol(this) : new BMSProtocol(this);
                protocol.Initialize(new ProtocolParams { IncomingCompression = "", OutgoingCompression = "" });
            }

            public int NoDelay
            {
                set { client.NoDelay = value != 0; }
            }

            internal void Read()
            {
                byte[] buffer = new byte[8192];
                try
                {
                    int read;
                    while ((read = stream.Read(buffer, 0, buffer.Length)) > 0)
                    {
                        Receive(buffer, read);
                    }
                }
                catch (Exception exception) when (exception is System.IO.IOException || exception is ObjectDisposedException || exception is MiddlewareException)
                {
                }
                Close();
            }

            internal void Receive(byte[] buffer, int length)
            {
                lock (messages)
                {
                    protocol.OnRxBuffer(buffer, length);
                    messages.Clear();
                    protocol.GetProcessedMessages(messages);
                    foreach (HeapMessage message in messages)
                    {
                        Dispatch(message);
                    }
                }
            }

            internal void Send(HeapMessage message)
            {
                List<byte[]> buffers = new List<byte[]>();
                lock (this)
                {
                    protocol.ConstructTxBuffers(message, buffers);
                    try
                    {
                        foreach (byte[] buffer in buffers)
                        {
                            stream.Write(buffer, 0, buffer.Length);
                        }
                    }
                    catch (Exception exception) when (exception is System.IO.IOException || exception is ObjectDisposedException)
                    {
                    }
                }
            }

            /// <summary>
            /// Replies to a request: its type, attributes On|Response|UseResponseAddress, its id
            /// and response context.
            /// </summary>
            internal void Reply(HeapMessage request, MessageBuilder body, StatusCode status)
            {
                RequestId requestId = new RequestId();
                requestId.ShallowCopy(request.RequestId);
                requestId.Attributes = RequestId.AttributeOn | RequestId.AttributeResponse | RequestId.AttributeUseResponseAddress;
                HeapMessage reply = new HeapMessage(body == null ? new byte[0] : body.Message, body == null ? 0 : body.Length, requestId, request.MessageType, false);
                reply.StatusCode = status;
                Send(reply);
            }

            internal void Close()
            {
                client.Close();
                server.Remove(this);
            }
        }
    }
}
