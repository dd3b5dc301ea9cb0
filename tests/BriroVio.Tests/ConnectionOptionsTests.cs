/*
 * Tests how ContentGatewayClient connects and reconnects under different options: retry and
 * alternative reconnect policies, the AMS and HTTP tunnel transports, proxies given explicitly or
 * taken from the process default, and connect errors. Each test starts in-process GatewayServer
 * instances loaded from data/gateway.txt and clients that each have their own TalraLin
 * application. Client callbacks become strings in a blocking queue, so a test can wait for each
 * event and check their order. The helpers register cleanups, and Dispose runs them with every
 * client shut down before any gateway is stopped or proxy killed.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Threading;
using BriroVio.ContentGatewayServer;
using BriroVio.ContentPlatform.ContentGatewayApi;
using BriroVio.ContentPlatform.ContentGatewayApi.Common;
using BriroVio.ContentPlatform.ContentGatewayApi.Reconnects;
using BriroVio.Middleware;
using BriroVio.Middleware.Application;
using BriroVio.Middleware.Service;
using Xunit;

namespace BriroVio.Tests
{
    public class ConnectionOptionsTests : IDisposable
    {
        /// <summary>
        /// Client cleanups are inserted at the front and gateway and proxy cleanups appended, so
        /// Dispose shuts clients down in reverse order of creation before stopping gateways and
        /// proxies in the order they were started.
        /// </summary>
        private readonly List<Action> cleanups = new List<Action>();

        public void Dispose()
        {
            foreach (Action cleanup in cleanups)
            {
                cleanup();
            }
        }

        /// <summary>
        /// A port is passed only to start a gateway again on the port of one that was stopped;
        /// otherwise the tests read server.Port after Start to learn where it listens.
        /// </summary>
        private GatewayServer Gateway(int port = 0, bool ams = false)
        {
            GatewayServer server = new GatewayServer(GatewayData.Load(Path.Combine(AppContext.BaseDirectory, "data", "gateway.txt")), port, ams);
            server.Start();
            cleanups.Add(server.Stop);
            return server;
        }

        private static string Url(GatewayServer server, string scheme = "bms")
        {
            return scheme + "://127.0.0.1:" + server.Port + "/ContentGateway";
        }

        private static int FreePort()
        {
            return GatewayFixture.FreePort();
        }

        private static ConnectParameters Parameters(string url, string user = "user")
        {
            // The password is "password" for the user "user" and the user name itself for any
            // other user, so "demo" logs on with "demo".
            return new ConnectParameters { Url = url, ServiceId = "ContentGateway", UserId = user, Password = user == "user" ? "password" : user };
        }

        private class Client : ContentGatewayClient
        {
            /// <summary>
            /// Holds "connect", "break" and "failed &lt;status&gt;" in the order the callbacks ran;
            /// Take blocks until the next one is there.
            /// </summary>
            public readonly BlockingCollection<string> Events = new BlockingCollection<string>();
            public Action OnFailed;
            public Client(TalraLin application) : base(application) { }
            public override void OnConnect() { Events.Add("connect"); }
            public override void OnBreak() { Events.Add("break"); }
            public override void OnConnectFailed(StatusCode errorCode)
            {
                // Runs before the failure is queued, so a test can act, for example start a
                // gateway on the failed port, before it takes the "failed" event.
                if (OnFailed != null) OnFailed();
                Events.Add("failed " + errorCode);
            }
        }

        /// <summary>
        /// A client of its own application: the clients of one application share its connection.
        /// </summary>
        private Client NewClient()
        {
            TalraLin application = new TalraLin(new Settings());
            application.StartThread();
            Client client = new Client(application);
            // Each cleanup clears the reconnect policy, disconnects, then tells the application's
            // threads to die and waits for them to exit.
            cleanups.Insert(0, () =>
            {
                client.ReconnectPolicy = null;
                client.Disconnect();
                application.PostDiesToThreads();
                application.WaitForThreadsToExit();
            });
            return client;
        }

        private static void AssertLoggedOnSoon(ContentGatewayClient client)
        {
            // Polls every 50 ms for up to 10 seconds; the assertion afterwards fails the test if
            // logon was not reached in time.
            DateTime end = DateTime.Now.AddSeconds(10);
            while (client.State != StateEnum.StateLoggedOn && DateTime.Now < end)
            {
                Thread.Sleep(50);
            }
            Assert.Equal(StateEnum.StateLoggedOn, client.State);
        }

        private static string Equal(ContentGatewayClient client, string symbol)
        {
            RealtimeResponseParameters response = new RealtimeResponseParameters();
            // Sends a GetEqual request for the symbol in table 1; Single also asserts that exactly
            // one response block came back.
            Assert.Equal(StatusCode.Normal, ContentGatewayClient.Equal.SendRequest(client, new GetEqual.RequestParameters { SymbolId = new SymbolId(1, symbol) }, response));
            return response.ResponseBlockList.Single().ResolvedKey.Symbol;
        }

        private static List<ServiceInstance> Services(params string[] urls)
        {
            // Each URL becomes a ContentGateway service instance whose third argument is its
            // position in the list, "0", "1" and so on.
            return urls.Select((url, i) => new ServiceInstance("ContentGateway", url, i.ToString())).ToList();
        }

        [Fact]
        public void RetryReconnectsAfterBreakAndAfterFailedConnect()
        {
            GatewayServer gateway = Gateway();
            Client client = NewClient();
            client.ReconnectPolicy = new ReconnectPolicyRetry(Parameters(Url(gateway)));
            Assert.Equal(StatusCode.Normal, client.Connect(Parameters(Url(gateway)), 10000));
            // The gateway's "drop user" command ends the session of "user", which the client
            // reports as a break before the retry policy logs it on again.
            gateway.Command("drop user");
            Assert.Equal("break", client.Events.Take());
            AssertLoggedOnSoon(client);
            Assert.Equal("SYM1", Equal(client, "SYM1"));
            // The "connect" event of the reconnect is taken only after the request, and Take waits
            // for it if it has not arrived yet.
            Assert.Equal("connect", client.Events.Take());

            int port = gateway.Port;
            gateway.Stop();
            Assert.Equal("break", client.Events.Take());
            // A failed connect to a port where nothing listens is reported with
            // StatusCode.UsernameInUse here, as in ConnectErrors.
            Assert.Equal("failed " + StatusCode.UsernameInUse, client.Events.Take());
            // The gateway is started again on the same port, and the retry policy logs the client
            // on to it.
            Gateway(port);
            AssertLoggedOnSoon(client);

            port = FreePort();
            Client later = NewClient();
            later.ReconnectPolicy = new ReconnectPolicyRetry(Parameters("bms://127.0.0.1:" + port + "/ContentGateway"), 0, 300);
            later.OnFailed = () => Gateway(port);
            // With a timeout of 0, Connect returns Normal at once and the refused connect arrives
            // later as a "failed" event; OnFailed then starts a gateway on that port, so the next
            // retry logs on.
            Assert.Equal(StatusCode.Normal, later.Connect(Parameters("bms://127.0.0.1:" + port + "/ContentGateway"), 0));
            Assert.Equal("failed " + StatusCode.UsernameInUse, later.Events.Take());
            AssertLoggedOnSoon(later);
        }

        [Fact]
        public void AlternativesTakeOverWhenTheFirstIsGone()
        {
            GatewayServer first = Gateway();
            GatewayServer second = Gateway();
            Client client = NewClient();
            ReconnectPolicyFindNextAlternative next = new ReconnectPolicyFindNextAlternative(Services(Url(first), Url(second)), Parameters(Url(first)));
            client.ReconnectPolicy = next;
            client.Connect(Parameters(Url(first)), 10000);
            first.Stop();
            Assert.Equal("break", client.Events.Take());
            AssertLoggedOnSoon(client);
            // After the first gateway stopped, the policy moved on to the second URL in its list,
            // and the second gateway now holds a connection for "user".
            Assert.Equal(Url(second), next.CurrentUrl);
            Assert.Contains(second.Connections(), c => c.UserId == "user");

            Client failing = NewClient();
            // The service list starts with another unused port and then the second gateway; the
            // first connect goes to a third free port as "demo", fails, and the policy still ends
            // up logged on.
            failing.ReconnectPolicy = new ReconnectPolicyFindNextAlternative(Services("bms://127.0.0.1:" + FreePort() + "/ContentGateway", Url(second)), Parameters(Url(first), "demo"), 0, 100);
            failing.Connect(Parameters("bms://127.0.0.1:" + FreePort() + "/ContentGateway", "demo"), 0);
            Assert.StartsWith("failed", failing.Events.Take());
            AssertLoggedOnSoon(failing);

            Client random = NewClient();
            ReconnectPolicyFindRandomAlternative randomPolicy = new ReconnectPolicyFindRandomAlternative(Services(Url(second)), Parameters(Url(second)));
            random.ReconnectPolicy = randomPolicy;
            // client is also logged on as "user" at the second gateway and is disconnected before
            // random logs on as the same user.
            client.Disconnect();
            random.Connect(Parameters(Url(second)), 10000);
            second.Command("drop user");
            Assert.Equal("break", random.Events.Take());
            AssertLoggedOnSoon(random);
            // With a single alternative, the random policy reconnects to that same URL after the
            // drop.
            Assert.Equal(Url(second), randomPolicy.CurrentUrl);

            Client randomAfterFailure = NewClient();
            ConnectParameters replacing = Parameters(Url(second), "demo");
            // failing is still logged on as "demo" at the second gateway; the reconnect parameters
            // for the same user carry LogonFlagDisconnectExisting.
            replacing.LogonFlags = ConnectParameters.LogonFlagDisconnectExisting;
            randomAfterFailure.ReconnectPolicy = new ReconnectPolicyFindRandomAlternative(Services(Url(second)), replacing, 0, 100);
            randomAfterFailure.Connect(Parameters("bms://127.0.0.1:" + FreePort() + "/ContentGateway", "demo"), 0);
            Assert.StartsWith("failed", randomAfterFailure.Events.Take());
            AssertLoggedOnSoon(randomAfterFailure);
        }

        [Fact]
        public void FindServicesReadsTheShippedFile()
        {
            List<ServiceInstance> services = new List<ServiceInstance>();
            // Climbs five directories from the test output folder to the examples folder of the
            // repository.
            string file = Path.Combine(AppContext.BaseDirectory, "../../../../../examples/ContentGatewayExample/ServiceLocation.xml");
            Assert.Equal(StatusCode.StatusCodeSuccess, ServiceApi.FindServices(ServiceApi.ConfigurationTypeFile, "ContentGateway",
                new Dictionary<string, object> { { "file_location", file } }, services));
            // The two services are expected in the order the file lists them.
            Assert.Equal(new[] { "bms://127.0.0.1:18000/ContentGateway", "bms://127.0.0.1:18001/ContentGateway" },
                services.Select(s => s.ServiceAccessPointList[0].Url));
        }

        [Fact]
        public void ConnectionOverAms()
        {
            // Started with ams set, the gateway serves AMS, and the client reaches it with the
            // "ams" scheme.
            GatewayServer gateway = Gateway(0, true);
            Client client = NewClient();
            Assert.Equal(StatusCode.Normal, client.Connect(Parameters(Url(gateway, "ams")), 10000));
            Assert.Equal("SYM2", Equal(client, "SYM2"));
        }

        [Fact]
        public void ConnectionThroughTheHttpTunnel()
        {
            GatewayServer gateway = Gateway();
            Client client = NewClient();
            // The "bmst2" scheme goes through the HTTP tunnel on the gateway's normal port.
            Assert.Equal(StatusCode.Normal, client.Connect(Parameters(Url(gateway, "bmst2")), 10000));
            Assert.Equal("SYM3", Equal(client, "SYM3"));
            client.Disconnect();
            // Waits until the first tunnel session is gone from the gateway, then checks that a
            // new client can open a second tunnel session.
            GatewayFixture.WaitForNoConnections(gateway);
            Assert.Equal(StatusCode.Normal, NewClient().Connect(Parameters(Url(gateway, "bmst2")), 10000));
        }

        /// <summary>
        /// Debian's tinyproxy on 127.0.0.1, with Basic authorization, allowing CONNECT to one port.
        /// </summary>
        private ConcurrentQueue<string> Proxy(int port, int connectPort)
        {
            string config = Path.GetTempFileName();
            // The configuration demands Basic authorization as proxyuser and proxypass and allows
            // CONNECT only to connectPort, so a CONNECT to any other port is refused.
            File.WriteAllText(config, "Port " + port + "\nListen 127.0.0.1\nTimeout 60\nUser nobody\nGroup nogroup\n"
                + "BasicAuth proxyuser proxypass\nConnectPort " + connectPort + "\nAllow 127.0.0.1\n");
            ConcurrentQueue<string> log = new ConcurrentQueue<string>();
            // The -d option keeps tinyproxy in the foreground, so both of its output streams can
            // be read into the log queue and the process can be killed at cleanup.
            Process process = Process.Start(new ProcessStartInfo("tinyproxy", "-d -c " + config) { RedirectStandardError = true, RedirectStandardOutput = true });
            process.ErrorDataReceived += (s, e) => { if (e.Data != null) log.Enqueue(e.Data); };
            process.OutputDataReceived += (s, e) => { if (e.Data != null) log.Enqueue(e.Data); };
            process.BeginErrorReadLine();
            process.BeginOutputReadLine();
            cleanups.Add(() => { process.Kill(); File.Delete(config); });
            DateTime end = DateTime.Now.AddSeconds(10);
            while (true)
            {
                try
                {
                    // Probes the proxy port until it accepts, for up to 10 seconds; after that the
                    // exception filter no longer matches and the SocketException fails the test.
                    new TcpClient("127.0.0.1", port).Close();
                    return log;
                }
                catch (SocketException) when (DateTime.Now < end)
                {
                    Thread.Sleep(100);
                }
            }
        }

        /// <summary>
        /// The CONNECT requests to the gateway that tinyproxy has logged, once it has logged the
        /// number expected (its log is read as it comes) or a few seconds have passed.
        /// </summary>
        private static int Connects(ConcurrentQueue<string> log, GatewayServer gateway, int expected)
        {
            DateTime end = DateTime.Now.AddSeconds(5);
            // Counts again on each pass because the log grows while tinyproxy runs; once the
            // expected count is reached it returns at once, otherwise it waits up to 5 seconds and
            // returns whatever count there is, so a larger count also shows up.
            while (log.Count(line => line.Contains("CONNECT 127.0.0.1:" + gateway.Port)) < expected && DateTime.Now < end)
            {
                Thread.Sleep(50);
            }
            return log.Count(line => line.Contains("CONNECT 127.0.0.1:" + gateway.Port));
        }

        [Fact]
        public void ConnectionsThroughProxies()
        {
            GatewayServer gateway = Gateway();
            int proxyPort = FreePort();
            ConcurrentQueue<string> log = Proxy(proxyPort, gateway.Port);

            ConnectParameters parameters = Parameters(Url(gateway));
            parameters.ProxyConnectionParameters.ProxyHost = "127.0.0.1";
            parameters.ProxyConnectionParameters.ProxyPort = proxyPort;
            parameters.ProxyConnectionParameters.ProxyUser = "proxyuser";
            parameters.ProxyConnectionParameters.ProxyPassword = "proxypass";
            Client client = NewClient();
            Assert.Equal(StatusCode.Normal, client.Connect(parameters, 10000));
            Assert.Equal("SYM1", Equal(client, "SYM1"));
            // The explicitly configured proxy must have carried exactly one CONNECT to the
            // gateway.
            Assert.Equal(1, Connects(log, gateway, 1));
            client.Disconnect();

            IWebProxy systemProxy = WebRequest.DefaultWebProxy;
            // The process-wide default proxy is replaced by tinyproxy for the auto-configured
            // client; the finally block puts the original back even if an assertion fails.
            WebRequest.DefaultWebProxy = new WebProxy("127.0.0.1", proxyPort);
            try
            {
                parameters = Parameters(Url(gateway));
                parameters.ProxyConnectionParameters.ProxyAutoConfigure = ProxyAutoConfigure.ProxyAutoConfigureFromIE;
                parameters.ProxyConnectionParameters.ProxyUser = "proxyuser";
                parameters.ProxyConnectionParameters.ProxyPassword = "proxypass";
                Client automatic = NewClient();
                // The count before this connect is the base, so the next assertion checks that
                // exactly one more CONNECT went through the proxy.
                int connects = Connects(log, gateway, 1);
                Assert.Equal(StatusCode.Normal, automatic.Connect(parameters, 10000));
                Assert.Equal(connects + 1, Connects(log, gateway, connects + 1));

                WebRequest.DefaultWebProxy = systemProxy;
                parameters = Parameters(Url(gateway), "demo");
                parameters.ProxyConnectionParameters.ProxyAutoConfigure = ProxyAutoConfigure.ProxyAutoConfigureFromIE;
                Assert.Equal(StatusCode.Normal, NewClient().Connect(parameters, 10000));
                // With the original default proxy restored, the auto-configured "demo" client must
                // connect without another CONNECT in the tinyproxy log.
                Assert.Equal(connects + 1, Connects(log, gateway, connects + 1));
            }
            finally
            {
                WebRequest.DefaultWebProxy = systemProxy;
            }
        }

        [Fact]
        public void ConnectErrors()
        {
            // An unknown URL scheme is rejected with StatusCodeInvalidProtocol.
            Assert.Equal(StatusCode.StatusCodeInvalidProtocol, NewClient().Connect(Parameters("xyz://127.0.0.1:1/ContentGateway"), 10000));
            // A port with no listener gives UsernameInUse, as on the failed reconnects above.
            Assert.Equal(StatusCode.UsernameInUse, NewClient().Connect(Parameters("bms://127.0.0.1:" + FreePort() + "/ContentGateway"), 10000));

            GatewayServer gateway = Gateway();
            int proxyPort = FreePort();
            // This proxy allows CONNECT only to port 443, so the CONNECT to the gateway's port is
            // refused, and Connect reports UsernameInUse.
            Proxy(proxyPort, 443);
            ConnectParameters parameters = Parameters(Url(gateway));
            parameters.ProxyConnectionParameters.ProxyHost = "127.0.0.1";
            parameters.ProxyConnectionParameters.ProxyPort = proxyPort;
            parameters.ProxyConnectionParameters.ProxyUser = "proxyuser";
            parameters.ProxyConnectionParameters.ProxyPassword = "proxypass";
            Assert.Equal(StatusCode.UsernameInUse, NewClient().Connect(parameters, 10000));
        }
    }
}
