/*
 * Runs the UDP receiver, transmitter and router service over real multicast groups within one test
 * process. The helpers start a TalraLin application for each side, build a receiver or transmitter
 * from Feed.* property dictionaries, and record each teardown in cleanups. Relay stands between a
 * transmitter group and a receiver group and drops chosen datagrams, so retransmission, gap
 * skipping and resync can be observed. Received payloads are collected in a blocking collection,
 * and Take waits for them with a timeout.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Threading;
using System.Text;
using BriroVio.Middleware.Application;
using BriroVio.Middleware.Communication;
using BriroVio.Middleware.Communication.Udp;
using BriroVio.Middleware.Service;
using BriroVio.Middleware.System;
using Xunit;

namespace BriroVio.Tests
{
    /// <summary>
    /// Multicast runs only inside the private network namespace of tests/run.sh.
    /// </summary>
    public class UdpTests : IDisposable
    {
        /// <summary>
        /// Run in list order by Dispose. Receivers, transmitters and relays are inserted at the
        /// front and applications are appended, so the components are stopped before the
        /// applications that host them.
        /// </summary>
        private readonly List<Action> cleanups = new List<Action>();

        /// <summary>
        /// Test sink for UdpInput. It decodes each delivered message as ASCII into Received, where
        /// the test thread reads it.
        /// </summary>
        private class Messages : UdpInput
        {
            public readonly BlockingCollection<string> Received = new BlockingCollection<string>();
            public int Datagrams;
            public override void OnMessage(byte[] bytes, int offset, int length) { Received.Add(Encoding.ASCII.GetString(bytes, offset, length)); }
            public override void OnDatagramReceived() { Datagrams++; }
            public override void OnEndOfPacket() { }
        }

        public void Dispose()
        {
            foreach (Action cleanup in cleanups)
            {
                cleanup();
            }
        }

        private TalraLin Application(string serviceLocations = null)
        {
            // A null ServiceLocationIniFile is used by tests that do not look up a service
            // location.
            TalraLin application = new TalraLin(new Settings { ServiceLocationIniFile = serviceLocations }, RouterServiceType.UDP);
            application.StartThread();
            // Appended, so the application threads are told to die and are awaited only after all
            // the inserted component cleanups have run.
            cleanups.Add(() => { application.PostDiesToThreads(); application.WaitForThreadsToExit(); });
            return application;
        }

        private static readonly string ShippedLocations = Path.Combine(AppContext.BaseDirectory, "../../../../../BriroVio.Middleware/ServiceLocation.xml");

        /// <summary>
        /// Only the most recently built receiver is kept here, so a stats assertion refers to the
        /// last Receiver call made before it.
        /// </summary>
        private UdpReceiver receiver;

        private Messages Receiver(string serviceLocations, string serviceId, IDictionary<string, string> extra = null)
        {
            TalraLin application = Application(serviceLocations);
            Dictionary<string, string> properties = new Dictionary<string, string>
            {
                { "Feed.ServiceId", serviceId }, { "Feed.InterfaceAddress", "0.0.0.0" }, { "Feed.PricesUdpReceiver.MaxDatagramQueueSize", "64" }
            };
            // Extra entries replace the defaults with the same key, for example a
            // MaxDatagramQueueSize of 0 instead of 64.
            foreach (KeyValuePair<string, string> property in extra ?? new Dictionary<string, string>())
            {
                properties[property.Key] = property.Value;
            }
            UdpInput.Settings settings = new UdpInput.Settings("Prices");
            settings.Read(properties, "Feed");
            Messages messages = new Messages();
            receiver = new UdpReceiver();
            int endPointId = application.ManagedEndPoint.EndPoint.Id;
            // The receiver's address pairs the application's endpoint id with a newly generated
            // port on that endpoint.
            receiver.Initialize(new Address(endPointId, PortGenerator.GenerateNewPort(endPointId)), settings, application, messages);
            // Inserted at the front so the receiver terminates before its application is shut
            // down.
            cleanups.Insert(0, receiver.Terminate);
            return messages;
        }

        private UdpTransmitter Transmitter(string url, int protocolVersion, bool bind = true)
        {
            Dictionary<string, string> properties = new Dictionary<string, string>
            {
                { "Feed.Tx.ServiceAccessPoint", url }, { "Feed.Tx.ProtocolVersion", protocolVersion.ToString() },
                { "Feed.Tx.Retransmission.MaxDatagramQueueSize", "64" }, { "Feed.Tx.HeartbeatInterval", "0" }
            };
            if (bind)
            {
                // When bind is false, BindAddress is left out of the settings entirely.
                properties["Feed.Tx.BindAddress"] = "127.0.0.1";
            }
            UdpTransmitter transmitter = new UdpTransmitter(Application(), UdpTransmitter.Settings.Initialize(properties, "Feed", "Tx"));
            cleanups.Insert(0, transmitter.Shutdown);
            return transmitter;
        }

        private static void Send(UdpTransmitter transmitter, params string[] messages)
        {
            foreach (string message in messages)
            {
                // Writes and flushes each message separately, so every message goes out in its own
                // datagram. This is what lets a relay drop count of n == 1 line up with the second
                // message.
                byte[] bytes = Encoding.ASCII.GetBytes(message);
                transmitter.Write(bytes, bytes.Length);
                transmitter.Flush();
            }
        }

        private static List<string> Take(Messages messages, int count)
        {
            List<string> received = new List<string>();
            string message;
            // Waits up to 5000 ms for each message and returns early with what has arrived. A
            // missing message therefore shows up as a shorter list in the assertion instead of a
            // hang.
            while (received.Count < count && messages.Received.TryTake(out message, 5000))
            {
                received.Add(message);
            }
            return received;
        }

        /// <summary>
        /// Version 1 leaves BindAddress out, so its transmitter binds on the default.
        /// </summary>
        [Theory]
        [InlineData(0)]
        [InlineData(1)]
        public void DatagramsArriveWholeAndInOrder(int protocolVersion)
        {
            Messages messages = Receiver(ShippedLocations, "Prices");
            // The third argument binds to loopback only for protocol version 0.
            UdpTransmitter transmitter = Transmitter("sbd://239.255.1.1:18100?mtu=1472", protocolVersion, protocolVersion == 0);
            Send(transmitter, "SYM1 100.25", "SYM2 20.10", "SYM3 5.05");
            Assert.Equal(new[] { "SYM1 100.25", "SYM2 20.10", "SYM3 5.05" }, Take(messages, 3));
        }

        private string Locations(string serviceId, string url)
        {
            string file = Path.GetTempFileName();
            // Writes a location file with a single service entry, which maps serviceId to the
            // given sbd group URL for the receiver's application.
            File.WriteAllText(file, "<services><service serviceId=\"" + serviceId + "\" id=\"1\" url=\"" + url + "\" /></services>");
            // Appended, so the file is deleted after the applications that read it have stopped.
            cleanups.Add(() => File.Delete(file));
            return file;
        }

        /// <summary>
        /// Passes datagrams from one group on to another, dropping those that drop says; what the
        /// receiver sends back goes on to the transmitter.
        /// </summary>
        private void Relay(IPEndPoint from, IPEndPoint to, Func<int, bool> drop)
        {
            UdpClient relay = new UdpClient();
            // ReuseAddress is set so the relay can bind the group port while other sockets in the
            // process may also use it.
            relay.Client.SetSocketOption(SocketOptionLevel.Socket, SocketOptionName.ReuseAddress, true);
            relay.Client.Bind(new IPEndPoint(IPAddress.Any, from.Port));
            relay.JoinMulticastGroup(from.Address);
            cleanups.Insert(0, relay.Close);
            Thread thread = new Thread(() =>
            {
                // The first source seen is taken to be the transmitter. From then on, any datagram
                // from another source is treated as traffic going back toward the transmitter.
                IPEndPoint transmitter = null;
                int count = 0;
                try
                {
                    while (true)
                    {
                        IPEndPoint source = new IPEndPoint(IPAddress.Any, 0);
                        byte[] datagram = relay.Receive(ref source);
                        if (transmitter == null || source.Equals(transmitter))
                        {
                            transmitter = source;
                            // count numbers only the transmitter's datagrams, starting at 0.
                            // drop(1) therefore removes the second datagram sent.
                            if (!drop(count++))
                            {
                                relay.Send(datagram, datagram.Length, to);
                            }
                        }
                        else
                        {
                            // Traffic from the receiver side is sent by unicast to the
                            // transmitter's source endpoint, so its requests for missing datagrams
                            // can reach it.
                            relay.Send(datagram, datagram.Length, transmitter);
                        }
                    }
                }
                catch (Exception exception) when (exception is SocketException || exception is ObjectDisposedException)
                {
                }
            });
            // Made a background thread so a relay still blocked in Receive cannot keep the test
            // process alive.
            thread.IsBackground = true;
            thread.Start();
        }

        [Fact]
        public void DroppedDatagramIsAskedForAgain()
        {
            Messages messages = Receiver(Locations("Relayed", "sbd://239.255.2.2:18201?mtu=1472"), "Relayed");
            // Drops "B". The receiver sees a hole between "A" and "C" and must request "B" again
            // through the relay.
            Relay(new IPEndPoint(IPAddress.Parse("239.255.2.1"), 18200), new IPEndPoint(IPAddress.Parse("239.255.2.2"), 18201), n => n == 1);
            UdpTransmitter transmitter = Transmitter("sbd://239.255.2.1:18200?mtu=1472", 1);
            Send(transmitter, "A", "B", "C");
            Assert.Equal(new[] { "A", "B", "C" }, Take(messages, 3));
            // Exactly one hole was filled by retransmission, namely the dropped "B".
            Assert.Equal(1, receiver.UdpReceiverStats.numberOfRetransmissionHoleFills);
        }

        [Fact]
        public void RouterServiceCarriesDataBetweenApplications()
        {
            TalraLin reading = Application();
            BlockingCollection<HeapMessage> received = new BlockingCollection<HeapMessage>();
            int port = PortGenerator.GenerateNewPort(reading.ManagedEndPoint.EndPoint.Id);
            // The component is registered on a generated port before the requests, so the router's
            // later data messages have a destination.
            reading.ManagedEndPoint.SetComponent(new Component(received), port);
            // Initialize, join and start are sent in this order. Each Request blocks until it gets
            // a success response, so one step never overlaps the next.
            Request(reading, port, RouterRequestUdpInitialize.MessageType, "0.0.0.0", 18300);
            Request(reading, port, BriroVio.Middleware.BrivaTec.MiddlewareMessageTypes.RouterRequestUserUdpMulticastJoin, null, 0);
            Request(reading, port, RouterRequestUdpStart.MessageType, null, 0);

            TalraLin sending = Application();
            // The sending side initializes on loopback with local port 0 and uses port 1 as its
            // source port, and it does not join or start.
            Request(sending, 1, RouterRequestUdpInitialize.MessageType, "127.0.0.1", 0);
            byte[] data = Encoding.ASCII.GetBytes("hello");
            // The payload is addressed to the group and port that the reading side joined, so the
            // router on the reading side passes it to the component.
            HeapMessage send = new IoHeapMessage(data, data.Length, new IPEndPoint(IPAddress.Parse("239.255.3.1"), 18300));
            send.MessageType = BriroVio.Middleware.BrivaTec.MiddlewareMessageTypes.UdpMessageData;
            send.SetSourceAddress(sending.ManagedEndPoint.EndPoint.Id, 1);
            sending.RouterService.EndPoint.PostMessage(send);

            HeapMessage message;
            Assert.True(received.TryTake(out message, 5000));
            Assert.Equal("hello", Encoding.ASCII.GetString(message.Message, 0, message.Length));
        }

        private class Component : ComponentAdapter
        {
            private readonly BlockingCollection<HeapMessage> received;
            public Component(BlockingCollection<HeapMessage> received) { this.received = received; }
            public override BriroVio.Middleware.StatusCode OnMessage(HeapMessage message) { received.Add(message); return BriroVio.Middleware.StatusCode.StatusCodeSuccess; }
        }

        private static void Request(TalraLin application, int port, int type, string address, int localPort)
        {
            BriroVio.Middleware.BrivaTec.MessageBuilder body = new BriroVio.Middleware.BrivaTec.MessageBuilder();
            // Only initialize requests carry a body. The join and start requests are posted with
            // an empty body.
            if (address != null)
            {
                RouterRequestUdpInitialize.Serialize(body, address, localPort, 0, 0, 1, "239.255.3.1", 18300);
            }
            SyncRequestId syncRequestId = new SyncRequestId();
            // When nothing was serialized, the builder's Message is replaced with an empty array
            // so the request always has a buffer.
            HeapMessage request = new HeapMessage(body.Message ?? new byte[0], body.Length, syncRequestId.RequestId, type, false);
            request.RequestId.Attributes = 0;
            request.SetSourceAddress(application.ManagedEndPoint.EndPoint.Id, port);
            application.RouterService.EndPoint.PostMessage(request);
            // Blocks for up to 5000 ms on the matching response and fails the test unless the
            // status is success.
            Assert.Equal(BriroVio.Middleware.StatusCode.StatusCodeSuccess, syncRequestId.GetResponse(5000).StatusCode);
        }

        [Fact]
        public void GapsAndMalformedDatagrams()
        {
            Messages messages = Receiver(Locations("Gappy", "sbd://239.255.4.2:18401?mtu=1472"), "Gappy",
                new Dictionary<string, string> { { "Feed.PricesUdpReceiver.MaxDatagramQueueSize", "0" }, { "Feed.PricesUdpReceiver.ShouldIgnoreGaps", "true" } });
            Relay(new IPEndPoint(IPAddress.Parse("239.255.4.1"), 18400), new IPEndPoint(IPAddress.Parse("239.255.4.2"), 18401), n => n == 1);
            UdpTransmitter transmitter = Transmitter("sbd://239.255.4.1:18400?mtu=1472", 1);
            Send(transmitter, "A", "B", "C");
            // "B" is dropped, so only two messages arrive. Take waits its full timeout for a third
            // that never comes.
            Assert.Equal(new[] { "A", "C" }, Take(messages, 3));

            using (UdpClient bad = new UdpClient(new IPEndPoint(IPAddress.Loopback, 0)))
            {
                // Two bytes from a foreign loopback socket are sent straight to the receiver's
                // group, bypassing the relay. The receiver counts this as a processing error and
                // keeps running.
                bad.Send(new byte[] { 0xFF, 1 }, 2, new IPEndPoint(IPAddress.Parse("239.255.4.2"), 18401));
            }
            Send(transmitter, "D");
            // Delivery continues after the malformed datagram, and "D" still arrives.
            Assert.Equal(new[] { "D" }, Take(messages, 1));
            Assert.Equal(1, receiver.UdpReceiverStats.processingErrors);

            // A datagram too far past a hole resyncs the receiver, after the cached datagrams.
            Messages resynced = Receiver(Locations("Resync", "sbd://239.255.4.4:18403?mtu=1472"), "Resync",
                new Dictionary<string, string> { { "Feed.PricesUdpReceiver.MaxDatagramQueueSize", "4" }, { "Feed.PricesUdpReceiver.InitialRerequestTimeout", "10000" } });
            // Of transmitter datagrams 0 to 9 (A to J), index 1 (B) and indexes 3 to 8 (D to I)
            // are dropped, so only A, C and J reach the receiver.
            Relay(new IPEndPoint(IPAddress.Parse("239.255.4.3"), 18402), new IPEndPoint(IPAddress.Parse("239.255.4.4"), 18403), n => n == 1 || (n > 2 && n < 9));
            Send(Transmitter("sbd://239.255.4.3:18402?mtu=1472", 1), "A", "B", "C", "D", "E", "F", "G", "H", "I", "J");
            // "A" arrives in order and "C" is cached behind the hole left by "B". "J" then lands
            // too far past that hole, so "C" is delivered followed by "J".
            Assert.Equal(new[] { "A", "C", "J" }, Take(resynced, 3));
        }
    }
}
