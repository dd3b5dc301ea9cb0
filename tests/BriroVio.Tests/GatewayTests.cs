/*
 * Runs the content gateway client against a GatewayServer in the same process, loaded from
 * data/gateway.txt and listening on a loopback port that the system chooses. GatewayFixture is
 * shared by the test class and collects the server's report lines. Each test gets its own TalraLin
 * application and client, whose callbacks fill a Recorder's blocking queues, so tests can wait on
 * updates, responses and connection events with a timeout. Families lists one entry per realtime
 * request kind with the symbols the data should return, and both the synchronous and the
 * posted-request tests loop over it. Dispose disconnects, stops the application's threads, then
 * waits for the server to drop the connection before the next test logs on as the same user.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading;
using BriroVio.ContentGatewayServer;
using BriroVio.ContentPlatform.ContentGatewayApi;
using BriroVio.ContentPlatform.ContentGatewayApi.ClientCallbacks;
using BriroVio.ContentPlatform.ContentGatewayApi.Common;
using BriroVio.ContentPlatform.ContentGatewayApi.RequestParameters;
using BriroVio.Middleware;
using BriroVio.Middleware.Application;
using BriroVio.Middleware.BrivaTec;
using BriroVio.Middleware.System;
using Xunit;
using ContentGatewayHeapMessagePool = BriroVio.ContentPlatform.ContentGatewayApi.System.HeapMessagePool;

namespace BriroVio.Tests
{
    /// <summary>
    /// The content gateway stand-in, started in the test process on a free loopback port.
    /// </summary>
    public class GatewayFixture : IDisposable
    {
        public readonly GatewayServer Server;
        /// <summary>
        /// A concurrent queue, because Report is raised by the server while test threads read the
        /// queue.
        /// </summary>
        public readonly ConcurrentQueue<string> Reports = new ConcurrentQueue<string>();

        public GatewayFixture()
        {
            // Port 0 lets the system pick a free port; Url reads the port actually bound from
            // Server.Port once the server has started.
            Server = new GatewayServer(GatewayData.Load(Path.Combine(AppContext.BaseDirectory, "data", "gateway.txt")), 0);
            // Subscribes before Start, so no report raised during start-up is lost.
            Server.Report += Reports.Enqueue;
            Server.Start();
        }

        public string Url
        {
            // The URL every test connects to uses the bms scheme, loopback and the ContentGateway
            // path; tests may append query options or replace it.
            get { return "bms://127.0.0.1:" + Server.Port + "/ContentGateway"; }
        }

        public void Dispose()
        {
            Server.Stop();
        }

        /// <summary>
        /// Waits until the gateway has seen every client go, so that the next test may log on as
        /// the same user.
        /// </summary>
        public void WaitForNoConnections()
        {
            WaitForNoConnections(Server);
        }

        public static void WaitForNoConnections(GatewayServer server)
        {
            // Polls every 20 ms and gives up after 10 seconds without failing, leaving any later
            // logon problem to the next test.
            DateTime end = DateTime.Now.AddSeconds(10);
            while (server.Connections().Count > 0 && DateTime.Now < end)
            {
                Thread.Sleep(20);
            }
        }

        public static int FreePort()
        {
            // Binding to port 0 and reading LocalEndpoint yields a port the system considered
            // free; the listener is stopped at once so the caller can bind it.
            System.Net.Sockets.TcpListener listener = new System.Net.Sockets.TcpListener(System.Net.IPAddress.Loopback, 0);
            listener.Start();
            int port = ((System.Net.IPEndPoint)listener.LocalEndpoint).Port;
            listener.Stop();
            return port;
        }
    }

    /// <summary>
    /// Records what the client's callbacks receive.
    /// </summary>
    public class Recorder : RealtimeResponsesCallbackAdapter
    {
        /// <summary>
        /// BlockingCollection lets a test thread block in TryTake with a timeout while the client's
        /// callbacks add from another thread.
        /// </summary>
        public readonly BlockingCollection<HeapMessage> Updates = new BlockingCollection<HeapMessage>();
        public readonly BlockingCollection<HeapMessage> Responses = new BlockingCollection<HeapMessage>();
        public readonly BlockingCollection<string> Events = new BlockingCollection<string>();

        public override void OnRecordUpdate(HeapMessage update) { Updates.Add(update); }
        /// <summary>
        /// Every kind of realtime response goes into the one Responses queue, so a posted-request
        /// test takes them in arrival order without knowing the kind.
        /// </summary>
        public override void OnGetFirstResponse(HeapMessage response) { Responses.Add(response); }
        public override void OnGetLastResponse(HeapMessage response) { Responses.Add(response); }
        public override void OnGetNextResponse(HeapMessage response) { Responses.Add(response); }
        public override void OnGetPreviousResponse(HeapMessage response) { Responses.Add(response); }
        public override void OnGetEqualResponse(HeapMessage response) { Responses.Add(response); }
        public override void OnGetMultipleEqualResponse(HeapMessage response) { Responses.Add(response); }
        public override void OnGetMultiplePatternMatchResponse(HeapMessage response) { Responses.Add(response); }
        public override void OnGetMultiplePatternMatchListResponse(HeapMessage response) { Responses.Add(response); }
        public override void OnGetMatchResponse(HeapMessage response) { Responses.Add(response); }
        public override void OnGetMultipleMatchResponse(HeapMessage response) { Responses.Add(response); }

        /// <summary>
        /// Turns connection callbacks into short strings on the Recorder's Events queue; a failed
        /// connect appends its status code, so tests compare against "failed " plus the code.
        /// </summary>
        public class Communication : CommunicationCallbackAdapter
        {
            private readonly Recorder recorder;
            public Communication(Recorder recorder) { this.recorder = recorder; }
            public override void OnConnect() { recorder.Events.Add("connect"); }
            public override void OnConnectFailed(StatusCode errorCode) { recorder.Events.Add("failed " + errorCode); }
            public override void OnDisconnect() { recorder.Events.Add("disconnect"); }
            public override void OnBreak() { recorder.Events.Add("break"); }
        }
    }

    public class GatewayTests : IClassFixture<GatewayFixture>, IDisposable
    {
        private readonly GatewayFixture gateway;
        private readonly TalraLin application;
        private readonly ContentGatewayClient client;
        private readonly Recorder recorder = new Recorder();

        /// <summary>
        /// Each test gets a new application and client, with its thread started and callbacks
        /// attached before any test calls Connect, so the first events reach the Recorder.
        /// </summary>
        public GatewayTests(GatewayFixture gateway)
        {
            this.gateway = gateway;
            application = new TalraLin(new Settings());
            application.StartThread();
            client = new ContentGatewayClient(application);
            client.RealtimeResponsesCallback = recorder;
            client.CommunicationCallback = new Recorder.Communication(recorder);
        }

        public void Dispose()
        {
            // The client disconnects while the application's threads still run; then the threads
            // are told to die and awaited; and the fixture waits for the server to see the
            // connection close.
            client.Disconnect();
            application.PostDiesToThreads();
            application.WaitForThreadsToExit();
            gateway.WaitForNoConnections();
        }

        private ConnectParameters Parameters(string userId, string password)
        {
            // Every connect uses the fixture's URL and service id; only the user and password vary
            // between calls.
            return new ConnectParameters { Url = gateway.Url, ServiceId = "ContentGateway", UserId = userId, Password = password };
        }

        private static string Symbols(RealtimeResponseParameters response)
        {
            // Joins the resolved symbol of each response block with spaces, appending ":" and the
            // status to any block that is not valid. One string then compares a whole response,
            // for example "SYM3 SYM1".
            return string.Join(" ", response.ResponseBlockList.Select(b => b.ResolvedKey.Symbol + (b.IsValidResponse() ? "" : ":" + b.Status)));
        }

        private string Next(BlockingCollection<string> events)
        {
            string next;
            // Waits up to 10 seconds and fails the test rather than hanging when no event comes.
            Assert.True(events.TryTake(out next, 10000));
            return next;
        }

        private class Family
        {
            /// <summary>
            /// One request kind as closures over the same helper and parameters, together with the
            /// symbol string expected back.
            /// </summary>
            public Func<ContentGatewayClient, RealtimeResponseParameters, StatusCode> Send;
            public Func<ContentGatewayClient, RequestId, StatusCode> Post;
            public Func<ContentGatewayClient, HeapMessage, RealtimeResponseParameters, StatusCode> Deserialize;
            public string Expected;
        }

        /// <summary>
        /// Binds the typed parameters into closures, so the loops need no generic type; Send waits
        /// up to 10000 ms for the answer.
        /// </summary>
        private static Family Of<P>(RealtimeRequestHelper<P> helper, P parameters, string expected) where P : IRequestParameters
        {
            return new Family
            {
                Send = (c, r) => helper.SendRequest(c, parameters, r, 10000),
                Post = (c, id) => helper.PostRequest(c, id, parameters),
                Deserialize = (c, m, r) => helper.Deserialize(c, m, r),
                Expected = expected
            };
        }

        private static IEnumerable<Family> Families()
        {
            // Taken together, the expected strings place table 1 in the order OTHER, SYM1, SYM2,
            // SYM3. First with two records gives OTHER SYM1, Last walks backwards to give SYM3
            // SYM2, and Next and Previous of SYM1 give its two neighbours.
            yield return Of(ContentGatewayClient.First, new GetFirst.RequestParameters { TableNumber = 1, NumberOfRecords = 2 }, "OTHER SYM1");
            yield return Of(ContentGatewayClient.Last, new GetLast.RequestParameters { TableNumber = 1, NumberOfRecords = 2 }, "SYM3 SYM2");
            yield return Of(ContentGatewayClient.Next, new GetNext.RequestParameters { SymbolId = new SymbolId(1, "SYM1") }, "SYM2");
            yield return Of(ContentGatewayClient.Previous, new GetPrevious.RequestParameters { SymbolId = new SymbolId(1, "SYM1") }, "OTHER");
            yield return Of(ContentGatewayClient.Equal, new GetEqual.RequestParameters { SymbolId = new SymbolId(1, "SYM2") }, "SYM2");
            yield return Of(ContentGatewayClient.Match, new GetMatch.RequestParameters { SymbolId = new SymbolId(1, "SYM3") }, "SYM3");
            GetMultipleEqual.RequestParameters multipleEqual = new GetMultipleEqual.RequestParameters();
            multipleEqual.SymbolIdList.Add(new SymbolId(1, "SYM3"));
            multipleEqual.SymbolIdList.Add(new SymbolId(1, "SYM1"));
            // MultipleEqual answers in the order the symbols were listed, SYM3 before SYM1, not in
            // table order.
            yield return Of(ContentGatewayClient.MultipleEqual, multipleEqual, "SYM3 SYM1");
            GetMultipleMatch.RequestParameters multipleMatch = new GetMultipleMatch.RequestParameters();
            multipleMatch.SymbolIdList.Add(new SymbolId(1, "OTHER"));
            yield return Of(ContentGatewayClient.MultipleMatch, multipleMatch, "OTHER");
            // "SYM*" matches three of the four symbols, leaving out OTHER.
            yield return Of(ContentGatewayClient.MultiplePatternMatch, new GetMultiplePatternMatch.RequestParameters { TableNumber = 1, SymbolPattern = "SYM*" }, "SYM1 SYM2 SYM3");
            GetMultiplePatternMatchList.RequestParameters patternList = new GetMultiplePatternMatchList.RequestParameters { TableNumber = 1 };
            patternList.SymbolPatternList.Add("O*");
            patternList.SymbolPatternList.Add("SYM2");
            // The results follow the pattern list: "O*" yields OTHER, then "SYM2" yields only
            // itself.
            yield return Of(ContentGatewayClient.MultiplePatternMatchList, patternList, "OTHER SYM2");
        }

        [Fact]
        public void ConnectWithTimeout()
        {
            // With a 10000 ms timeout, Connect returns only once logged on, so the state and
            // protocol version 9 can be checked straight away.
            Assert.Equal(StatusCode.Normal, client.Connect(Parameters("user", "password"), 10000));
            Assert.Equal(StateEnum.StateLoggedOn, client.State);
            Assert.Equal(9, client.ProtocolVersion);
        }

        [Fact]
        public void ConnectWithoutWaitingAndDisconnect()
        {
            ConnectParameters repeated = Parameters("user", "password");
            // Appends the noDelay option twice to check that a repeated option still connects.
            repeated.Url += "?noDelay&noDelay";
            // A timeout of 0 returns Normal at once, and the outcome arrives only as an event;
            // that is why the wrong-password connect below also returns Normal and its failure is
            // read from the queue.
            Assert.Equal(StatusCode.Normal, client.Connect(repeated, 0));
            Assert.Equal("connect", Next(recorder.Events));
            Assert.Equal(StatusCode.Normal, client.Disconnect());
            Assert.Equal("disconnect", Next(recorder.Events));
            Assert.Equal(StatusCode.Normal, client.Connect(Parameters("user", "wrong"), 0));
            Assert.Equal("failed " + StatusCode.StatusCodeInvalidPassword, Next(recorder.Events));
        }

        [Fact]
        public void RealtimeRequestsSynchronous()
        {
            client.Connect(Parameters("user", "password"), 10000);
            foreach (Family family in Families())
            {
                RealtimeResponseParameters response = new RealtimeResponseParameters();
                Assert.Equal(StatusCode.Normal, family.Send(client, response));
                Assert.Equal(family.Expected, Symbols(response));
            }
        }

        [Fact]
        public void RealtimeRequestsPosted()
        {
            client.Connect(Parameters("user", "password"), 10000);
            foreach (Family family in Families())
            {
                // Every post uses request id 42, and each response must echo it back; the loop
                // finishes one family before posting the next, so responses cannot mix.
                Assert.Equal(StatusCode.Normal, family.Post(client, new RequestId(42)));
                HeapMessage message;
                Assert.True(recorder.Responses.TryTake(out message, 10000));
                Assert.Equal(new RequestId(42), message.RequestId);
                RealtimeResponseParameters response = new RealtimeResponseParameters();
                // Deserialize is given the raw message exactly as the callback received it.
                Assert.Equal(StatusCode.Normal, family.Deserialize(client, message, response));
                Assert.Equal(family.Expected, Symbols(response));
            }
        }

        [Fact]
        public void ResponsesComeInBlocksOfMaxResponseBlocks()
        {
            client.Connect(Parameters("user", "password"), 10000);
            // "*" matches all four symbols, and MaxResponseBlocks 1 makes the server answer in
            // several messages; SendRequest must gather them, so the response still lists every
            // symbol in table order.
            GetMultiplePatternMatch.RequestParameters request = new GetMultiplePatternMatch.RequestParameters { TableNumber = 1, SymbolPattern = "*", MaxResponseBlocks = 1 };
            RealtimeResponseParameters response = new RealtimeResponseParameters();
            Assert.Equal(StatusCode.Normal, ContentGatewayClient.MultiplePatternMatch.SendRequest(client, request, response));
            Assert.Equal("OTHER SYM1 SYM2 SYM3", Symbols(response));
        }

        private RecordUpdate NextUpdate()
        {
            HeapMessage update;
            Assert.True(recorder.Updates.TryTake(out update, 10000));
            RecordUpdate recordUpdate = new RecordUpdate();
            // Decodes with the client's negotiated protocol version, not a fixed one.
            Assert.Equal(StatusCode.Normal, ContentGatewayClient.DeserializeRecordUpdate(client.ProtocolVersion, new MessageValidator(), update, recordUpdate));
            return recordUpdate;
        }

        private void AssertNoUpdateAfter(string command)
        {
            // A request answered on the same connection shows that the unsubscribe before it has
            // been read.
            ContentGatewayClient.Equal.SendRequest(client, new GetEqual.RequestParameters { SymbolId = new SymbolId(1, "SYM1") }, new RealtimeResponseParameters());
            // The update command goes only after that round trip, so 500 ms with no update counts
            // as proof that the subscription has gone.
            gateway.Server.Command(command);
            HeapMessage update;
            Assert.False(recorder.Updates.TryTake(out update, 500));
        }

        [Fact]
        public void SubscriptionsAndUnsubscribes()
        {
            client.Connect(Parameters("user", "password"), 10000);
            GetEqual.RequestParameters request = new GetEqual.RequestParameters { SymbolId = new SymbolId(1, "SYM1") };
            // A full subscription makes the GetEqual subscribe as well, and its response carries
            // the SubscriptionCookie used to unsubscribe.
            request.SubscribeParameters.Type = SubscribeParameters.TypeEnum.TypeFull;
            RealtimeResponseParameters response = new RealtimeResponseParameters();
            ContentGatewayClient.Equal.SendRequest(client, request, response);
            // The server command gives table, symbol and field=value; the update must arrive with
            // field 13 present.
            gateway.Server.Command("update 1 SYM1 13=1200");
            RecordUpdate recordUpdate = NextUpdate();
            Assert.Equal("SYM1", recordUpdate.SymbolId.Symbol);
            Assert.True(new FieldListValidator(recordUpdate.FieldData).IsFieldPresent(13));
            Assert.Equal(StatusCode.Normal, client.Unsubscribe(response.SubscriptionCookie, new List<SymbolId> { new SymbolId(1, "SYM1") }));
            AssertNoUpdateAfter("update 1 SYM1 13=1300");

            long tableCookie = 0;
            SubscribeTableParameters table = new SubscribeTableParameters();
            table.TableNumberList.Add(1);
            // The table subscription returns its cookie through ref; after that, any symbol in
            // table 1 is delivered, SYM2 included.
            Assert.Equal(StatusCode.Normal, client.SubscribeToTable(table, ref tableCookie));
            gateway.Server.Command("update 1 SYM2 13=700");
            Assert.Equal("SYM2", NextUpdate().SymbolId.Symbol);
            client.Unsubscribe(tableCookie);
            AssertNoUpdateAfter("update 1 SYM2 13=800");

            long feedCookie = 0;
            // A feed subscription with default parameters receives the record updated in table 37,
            // and is removed through the list overload of Unsubscribe.
            Assert.Equal(StatusCode.Normal, client.SubscribeToFeed(new SubscribeFeedParameters(), ref feedCookie));
            gateway.Server.Command("update 37 NYSE 311=NYSE");
            Assert.Equal("NYSE", NextUpdate().SymbolId.Symbol);
            client.Unsubscribe(new List<long> { feedCookie });
            AssertNoUpdateAfter("update 37 NYSE 311=New York Stock Exchange");

            // Subscribes to the feed again so that UnsubscribeAll has something to remove;
            // afterwards even a table 1 update must not arrive.
            client.SubscribeToFeed(new SubscribeFeedParameters(), ref feedCookie);
            Assert.Equal(StatusCode.Normal, client.UnsubscribeAll());
            AssertNoUpdateAfter("update 1 SYM3 13=10");
        }

        [Fact]
        public void ConnectionWithHeapMessagePool()
        {
            // Installs a pooled heap message factory on the application before connecting, so the
            // logon and the request run on pooled messages.
            application.HeapMessageFactory = new ContentGatewayHeapMessagePool(16, 4096);
            Assert.Equal(StatusCode.Normal, client.Connect(Parameters("user", "password"), 10000));
            RealtimeResponseParameters response = new RealtimeResponseParameters();
            Assert.Equal(StatusCode.Normal, ContentGatewayClient.Equal.SendRequest(client, new GetEqual.RequestParameters { SymbolId = new SymbolId(1, "SYM3") }, response));
            Assert.Equal("SYM3", Symbols(response));
        }

        [Fact]
        public void MonitorMessagesReachTheGateway()
        {
            client.Connect(Parameters("user", "password"), 10000);
            DateTime end = DateTime.Now.AddSeconds(15);
            // Monitor stats reach the server on the client's own timing, so the test polls the
            // reports for up to 15 seconds.
            while (!gateway.Reports.Any(r => r.Contains("end point stats")) && DateTime.Now < end)
            {
                Thread.Sleep(200);
            }
            // Both the end-point stats line and the client stats line must start with the
            // logged-on user's name.
            Assert.Contains(gateway.Reports, r => r.StartsWith("monitor user end point stats"));
            Assert.Contains(gateway.Reports, r => r.StartsWith("monitor user client stats"));
        }

        [Fact]
        public void ConnectErrors()
        {
            ConnectParameters unknownScheme = Parameters("user", "password");
            unknownScheme.Url = "xyz://127.0.0.1:1/ContentGateway";
            // An unknown URL scheme gives InvalidProtocol; an empty user id or password gives its
            // own status code.
            Assert.Equal(StatusCode.StatusCodeInvalidProtocol, client.Connect(unknownScheme, 10000));
            Assert.Equal(StatusCode.MissingUserId, client.Connect(Parameters("", "password"), 10000));
            Assert.Equal(StatusCode.MissingPassword, client.Connect(Parameters("user", ""), 10000));
            // On a client that is not connected, a request returns ApiNotInConnectedState instead
            // of waiting.
            Assert.Equal(StatusCode.ApiNotInConnectedState, ContentGatewayClient.Equal.SendRequest(client, new GetEqual.RequestParameters(), new RealtimeResponseParameters()));
            Assert.Equal(StatusCode.StatusCodeInvalidUser, client.Connect(Parameters("nobody", "password"), 10000));

            // A second client on the same application is refused for a wrong password.
            ContentGatewayClient second = new ContentGatewayClient(application);
            Assert.Equal(StatusCode.StatusCodeInvalidPassword, second.Connect(Parameters("user", "wrong"), 10000));

            ContentGatewayClient third = new ContentGatewayClient(application);
            Assert.Equal(StatusCode.Normal, third.Connect(Parameters("demo", "demo"), 10000));
            // A second Connect on a client already logged on is a TransitionError.
            Assert.Equal(StatusCode.TransitionError, third.Connect(Parameters("demo", "demo"), 10000));
            RealtimeResponseParameters response = new RealtimeResponseParameters();
            // An unknown symbol does not fail the request: it comes back as a single block with
            // StatusSourceNotFound.
            ContentGatewayClient.Equal.SendRequest(third, new GetEqual.RequestParameters { SymbolId = new SymbolId(1, "NOPE") }, response);
            Assert.Equal(ResponseBlock.StatusEnum.StatusSourceNotFound, response.ResponseBlockList.Single().Status);

            TalraLin otherApplication = new TalraLin(new Settings());
            otherApplication.StartThread();
            // A client on a separate application trying to log on as demo while the third client
            // holds that name gets UsernameInUse. The third client is then disconnected and the
            // other application stopped, so the fixture's wait can finish.
            Assert.Equal(StatusCode.UsernameInUse, new ContentGatewayClient(otherApplication).Connect(Parameters("demo", "demo"), 10000));
            third.Disconnect();
            otherApplication.PostDiesToThreads();
            otherApplication.WaitForThreadsToExit();
        }
    }
}
