/*
 * Tests TableClient against GatewayServer instances started in the test process from
 * data/gateway.txt. The tests cover batched reads of a whole table, key lookups, opening without
 * waiting, reconnecting after a break, retrying a failed open, and error statuses. Each test
 * registers cleanups as it goes: clients go to the front of the list and servers to the back, so
 * Dispose closes every client before stopping any server. The Client subclass records connect,
 * break and failed callbacks in a queue that WaitFor reads with a timeout.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using BriroVio.ContentGatewayServer;
using BriroVio.Middleware;
using BriroVio.Middleware.Application;
using BriroVio.Middleware.BrivaTec;
using BriroVio.Middleware.Database;
using BriroVio.Middleware.Service;
using Xunit;
using Record = BriroVio.Middleware.Database.Record;

namespace BriroVio.Tests
{
    public class TableClientTests : IDisposable
    {
        private readonly List<Action> cleanups = new List<Action>();

        private class Client : TableClient
        {
            public readonly BlockingCollection<string> Events = new BlockingCollection<string>();
            /// <summary>
            /// NewClient(true) uses this constructor, giving the client no application passed in;
            /// the other constructor takes an application whose thread is already started.
            /// </summary>
            public Client() : base() { }
            public Client(TalraLin application) : base(application) { }
            /// <summary>
            /// Connect is recorded after the base handler runs, and break before it.
            /// </summary>
            public override void OnConnect() { base.OnConnect(); Events.Add("connect"); }
            public override void OnBreak() { Events.Add("break"); base.OnBreak(); }
            public override void OnConnectFailed(StatusCode statusCode) { Events.Add("failed"); base.OnConnectFailed(statusCode); }
        }

        public void Dispose()
        {
            foreach (Action cleanup in cleanups)
            {
                cleanup();
            }
        }

        private GatewayServer Gateway(int port = 0)
        {
            GatewayServer server = new GatewayServer(GatewayData.Load(Path.Combine(AppContext.BaseDirectory, "data", "gateway.txt")), port);
            server.Start();
            cleanups.Add(server.Stop);
            return server;
        }

        private Client NewClient(bool ownApplication)
        {
            Client client;
            if (ownApplication)
            {
                client = new Client();
            }
            else
            {
                TalraLin application = new TalraLin(new Settings());
                application.StartThread();
                client = new Client(application);
            }
            cleanups.Insert(0, () => { client.CloseService(); });
            return client;
        }

        private static ServiceHandle Handle(string table, int port)
        {
            // Loopback bms URL on the given port; the service name is the table to open.
            return new ServiceHandle(table, "bms://127.0.0.1:" + port + "/Tables");
        }

        /// <summary>
        /// Walks the table three records at a time, with StepFirst and StepNext advancing recordId
        /// until it becomes -1. The batch is cleared before each StepNext, so each pass reads only
        /// the new records.
        /// </summary>
        private static List<string> ReadWhole(TableClient client)
        {
            List<string> symbols = new List<string>();
            int recordId = 0;
            List<Record> batch = new List<Record>();
            Assert.Equal(StatusCode.StatusCodeSuccess, client.StepFirst(ref recordId, batch, 3));
            while (recordId != -1)
            {
                symbols.AddRange(batch.Select(r => r.GetFieldString(456)));
                batch.Clear();
                Assert.Equal(StatusCode.StatusCodeSuccess, client.StepNext(ref recordId, batch, 3));
            }
            return symbols;
        }

        private static Record Lookup(TableClient client, string symbol, out StatusCode status)
        {
            Key key = new Key();
            // The key is built on the client's primary index, with field 456 set to the symbol.
            key.Initialize(client, client.PrimaryIndexNumber);
            key.SetField(456, symbol);
            Record record = new Record();
            status = client.GetEqual(key, record);
            return record;
        }

        private static void WaitFor(BlockingCollection<string> events, string expected, int seconds = 10)
        {
            string next;
            Assert.True(events.TryTake(out next, seconds * 1000));
            Assert.Equal(expected, next);
        }

        [Fact]
        public void ReadsATableWholeAndARecordByKey()
        {
            GatewayServer gateway = Gateway();
            Client client = NewClient(false);
            client.OpenService(Handle("Equities", gateway.Port), 10000);
            Assert.Equal(new[] { "SYM1", "SYM2", "SYM3", "OTHER" }, ReadWhole(client));
            StatusCode status;
            Record record = Lookup(client, "SYM2", out status);
            Assert.Equal(StatusCode.StatusCodeSuccess, status);
            Assert.Equal("Symbol Two", record.GetFieldString(311));
            Assert.Equal("20.15", record.GetFieldString(12));
            // The non-ASCII name must come back intact.
            Assert.Equal("Other Compañía", Lookup(client, "OTHER", out status).GetFieldString(311));
        }

        [Fact]
        public void OpensWithoutWaitingAndReopensAfterABreak()
        {
            GatewayServer gateway = Gateway();
            Client client = NewClient(true);
            // A timeout of 0 makes OpenService return without waiting, so the test waits for the
            // connect event before reading.
            client.OpenService(Handle("Equities", gateway.Port), 0);
            WaitFor(client.Events, "connect");
            Assert.Equal(4, ReadWhole(client).Count);

            // Dropping the table at the server makes the client record a break and then connect
            // again on its own.
            gateway.Command("drop Equities");
            WaitFor(client.Events, "break");
            WaitFor(client.Events, "connect");
            StatusCode status;
            Assert.Equal("Symbol Three", Lookup(client, "SYM3", out status).GetFieldString(311));
        }

        [Fact]
        public void RetriesAFailedOpen()
        {
            // Nothing listens on this port yet, so the open fails. A server is then started on the
            // same port, and the client must connect within 15 seconds.
            int port = GatewayFixture.FreePort();
            Client client = NewClient(false);
            client.OpenService(Handle("Equities", port), 0);
            WaitFor(client.Events, "failed");
            Gateway(port);
            WaitFor(client.Events, "connect", 15);
            Assert.Contains("OTHER", ReadWhole(client));
        }

        [Fact]
        public void TableErrors()
        {
            GatewayServer gateway = Gateway();
            Client client = NewClient(false);
            int recordId = 0;
            // Stepping before any open throws MiddlewareException with NotConnected.
            Assert.Equal(StatusCode.StatusCodeNotConnected,
                Assert.Throws<MiddlewareException>(() => client.StepFirst(ref recordId, new List<Record>(), 3)).StatusCode);
            Assert.Equal(StatusCode.StatusCodeInvalidServiceID,
                Assert.Throws<MiddlewareException>(() => client.OpenService(Handle("Bonds", gateway.Port), 10000)).StatusCode);
            client.OpenService(Handle("Equities", gateway.Port), 10000);
            // A second open on a client that is already open throws WrongState.
            Assert.Equal(StatusCode.StatusCodeWrongState,
                Assert.Throws<MiddlewareException>(() => client.OpenService(Handle("Equities", gateway.Port), 10000)).StatusCode);
            StatusCode status;
            // A missing key is reported through the status with NotFound instead of an exception.
            Lookup(client, "NOPE", out status);
            Assert.Equal(StatusCode.StatusCodeNotFound, status);
        }
    }
}
