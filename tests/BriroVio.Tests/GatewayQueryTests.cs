/*
 * Runs xUnit tests of the content gateway client against one gateway shared through
 * GatewayFixture. The tests cover news, symbol search, time series, metadata, subscriptions,
 * conflation and error codes. Each test instance starts its own TalraLin application thread and
 * connects a Pushed client. Dispose disconnects and waits until the gateway reports no
 * connections, so no session carries over into the next test. SendRequest calls fill their
 * response objects directly, while PostRequest calls and server Command strings produce messages
 * that reach the overridden callbacks, land in Pushed.Received, and are picked out by type with
 * Next<T>.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using BriroVio.ContentPlatform.ContentGatewayApi;
using BriroVio.ContentPlatform.ContentGatewayApi.ClientCallbacks;
using BriroVio.ContentPlatform.ContentGatewayApi.Common;
using BriroVio.ContentPlatform.ContentGatewayApi.RequestParameters;
using BriroVio.ContentPlatform.ContentGatewayApi.TimeSeries;
using BriroVio.Middleware;
using BriroVio.Middleware.Application;
using BriroVio.Middleware.Database;
using BriroVio.Middleware.FieldTypes;
using BriroVio.Middleware.System;
using Xunit;
using DateTime = BriroVio.Middleware.FieldTypes.DateTime;

namespace BriroVio.Tests
{
    /// <summary>
    /// What the gateway pushes and what posted queries answer, as the client's callbacks see it.
    /// </summary>
    public class Pushed : ContentGatewayClient
    {
        /// <summary>
        /// Filled by the callbacks and drained by Next on the test thread; the blocking collection
        /// lets Next wait with a timeout instead of polling.
        /// </summary>
        public readonly BlockingCollection<object> Received = new BlockingCollection<object>();

        public Pushed(TalraLin application) : base(application) { }

        public override void OnNewsUpdate(HeapMessage update) { Received.Add(update); }
        public override void OnGetNewsStoriesResponse(HeapMessage response) { Received.Add(response); }
        public override void OnGetSymbolsResponse(HeapMessage response) { Received.Add(response); }
        public override void OnGetFirstHistoryResponse(HeapMessage response) { Received.Add(response); }
        /// <summary>
        /// Heartbeats are queued as DateTime, so Next&lt;DateTime&gt; can find them among the
        /// queued HeapMessage and string items.
        /// </summary>
        public override void OnHeartbeat(DateTime dateTime) { Received.Add(new DateTime(dateTime)); }
        /// <summary>
        /// Both conflation callbacks queue a string of number and interval; for example, a feed
        /// change for table 1 at interval 1000 becomes "1 1000", which the pushed-events test
        /// compares against.
        /// </summary>
        public override void OnFeedConflationChange(FeedConflationInfo info) { Received.Add(info.TableNumber + " " + info.ConflationInterval); }
        public override void OnDynamicConflationChange(DynamicConflationInfo info) { Received.Add(info.SubscriptionCookie + " " + info.ConflationInterval); }

        /// <summary>
        /// Takes items in arrival order and throws away any that are not a T, so a heartbeat queued
        /// ahead of a news message is lost while waiting for a HeapMessage. Each TryTake waits up
        /// to 10 seconds, and the test fails only when one wait passes with nothing queued; a
        /// steady flow of other types keeps the loop going.
        /// </summary>
        public T Next<T>()
        {
            object item;
            while (Received.TryTake(out item, 10000))
            {
                if (item is T)
                {
                    return (T)item;
                }
            }
            Assert.Fail("nothing received");
            // Assert.Fail throws, so this line is reached on no path; it lets every path of the
            // generic method return a value.
            return default(T);
        }
    }

    /// <summary>
    /// IClassFixture shares one GatewayFixture across the class, while xUnit builds a new instance,
    /// and so a new application and client, for each test.
    /// </summary>
    public class GatewayQueryTests : IClassFixture<GatewayFixture>, IDisposable
    {
        private readonly GatewayFixture gateway;
        private readonly TalraLin application;
        private readonly Pushed client;

        public GatewayQueryTests(GatewayFixture gateway)
        {
            this.gateway = gateway;
            application = new TalraLin(new Settings());
            application.StartThread();
            client = new Pushed(application);
            // Connect gets a 10-second timeout and must return Normal, or the test fails here in
            // the constructor.
            Assert.Equal(StatusCode.Normal, client.Connect(new ConnectParameters { Url = gateway.Url, ServiceId = "ContentGateway", UserId = "user", Password = "password" }, 10000));
        }

        /// <summary>
        /// The order matters: disconnect first, then stop the application's threads and wait for
        /// them, and last wait for the gateway to see the connection gone.
        /// </summary>
        public void Dispose()
        {
            client.Disconnect();
            application.PostDiesToThreads();
            application.WaitForThreadsToExit();
            gateway.WaitForNoConnections();
        }

        /// <summary>
        /// Reads field 524 from a story's field list as a text string; the tests compare stories by
        /// this value.
        /// </summary>
        private static string Headline(FieldData fieldData)
        {
            TextString headline;
            new FieldListValidator(fieldData).GetMelvilixFieldType(524, (int)FieldTypeEnum.FieldTypeTextString, out headline);
            return headline.ToString();
        }

        [Fact]
        public void NewsStoriesAndUpdates()
        {
            // MaxRecordsPerResponse is 1 and two stories match, yet StoryList holds both once
            // SendRequest returns. FlagSubscribe also leaves a subscription, whose cookie is put
            // in response.SubscriptionCookie.
            NewsRequestParameters request = new NewsRequestParameters { Query = "symbol one", NumberOfRecords = 10, MaxRecordsPerResponse = 1, Flags = NewsRequestParameters.FlagSubscribe };
            request.StartDate.Set(2024, 1, 1);
            // Only field 524 is requested, so field 523 is checked to be absent from the returned
            // field data.
            request.FieldIdList.Add(524);
            NewsResponseParameters response = new NewsResponseParameters();
            Assert.Equal(StatusCode.Normal, ContentGatewayClient.NewsStories.SendRequest(client, request, response));
            Assert.Equal(new[] { "Symbol One pays a dividend", "Symbol One raises its outlook" }, response.StoryList.Select(s => Headline(s.FieldData)));
            Assert.False(new FieldListValidator(response.StoryList[0].FieldData).IsFieldPresent(523));

            // Two stories are pushed, but only the SYM1 one matches the subscribed query. Next
            // returns the first HeapMessage queued, so the SYM3 story must not have produced one
            // ahead of it.
            gateway.Server.Command("news SYM1 Symbol One buys Symbol Two");
            gateway.Server.Command("news SYM3 Symbol Three is quiet");
            NewsUpdate newsUpdate = new NewsUpdate();
            Assert.Equal(StatusCode.Normal, NewsUpdateHelper.Deserialize(client, client.Next<HeapMessage>(), newsUpdate));
            Assert.Equal("Symbol One buys Symbol Two", Headline(newsUpdate.NewsStory.FieldData));
            // The update carries exactly one cookie, and it is the one from the subscribing
            // request.
            Assert.Equal(response.SubscriptionCookie, newsUpdate.SubscriptionCookieList.Single());

            // Sending the same subscribing query again raises its count in NewsSubscriptionMap to
            // 2; Single shows that no second entry is added for the query.
            NewsResponseParameters again = new NewsResponseParameters();
            Assert.Equal(StatusCode.Normal, ContentGatewayClient.NewsStories.SendRequest(client, request, again));
            SubscriptionInfo info = new SubscriptionInfo();
            Assert.Equal(StatusCode.Normal, client.GetSubscriptionInfo(255, info));
            Assert.Equal(2, info.NewsSubscriptionMap.Single(query => query.Key == "symbol one").Value);
            // Unsubscribing one cookie and then calling UnsubscribeAll must leave the news map
            // empty.
            Assert.Equal(StatusCode.Normal, client.Unsubscribe(response.SubscriptionCookie));
            Assert.Equal(StatusCode.Normal, client.UnsubscribeAll());
            Assert.Equal(StatusCode.Normal, client.GetSubscriptionInfo(255, info));
            Assert.Empty(info.NewsSubscriptionMap);
            // This story is pushed after unsubscribing, so it must not produce an update. The next
            // HeapMessage below is checked not to be a NewsUpdate.
            gateway.Server.Command("news SYM1 Symbol One buys Symbol Three");

            // PostRequest returns without the answer; the response arrives through
            // OnGetNewsStoriesResponse and is decoded from the queued message with Deserialize.
            Assert.Equal(StatusCode.Normal, ContentGatewayClient.NewsStories.PostRequest(client, new RequestId(5), new NewsRequestParameters { Query = "plant", NumberOfRecords = 5 }));
            NewsResponseParameters posted = new NewsResponseParameters();
            HeapMessage next = client.Next<HeapMessage>();
            Assert.NotEqual(NewsUpdate.MessageType, next.MessageType);
            Assert.Equal(StatusCode.Normal, ContentGatewayClient.NewsStories.Deserialize(client, next, posted));
            Assert.Equal("SYM2", posted.StoryList.Single().Symbol);
        }

        [Fact]
        public void SymbolDirectory()
        {
            // "symbol t" finds SYM2 and SYM3 in that order, and the requested FieldId comes back
            // in the response.
            GetSymbols.RequestParameters request = new GetSymbols.RequestParameters { SearchString = "symbol t", FieldId = 311 };
            GetSymbols.ResponseParameters response = new GetSymbols.ResponseParameters();
            Assert.Equal(StatusCode.Normal, ContentGatewayClient.Symbols.SendRequest(client, request, response));
            Assert.Equal("SYM2 SYM3", string.Join(" ", response.SymbolResponseList.Select(s => s.SymbolId.Symbol)));
            Assert.Equal(311, response.FieldId);

            // A broader search for "symbol" with MatchTypeAny and an entity-type exclude list.
            // Symbol Three, which the first search found, is not among the two matches returned.
            request = new GetSymbols.RequestParameters { SearchString = "symbol", MatchType = SymbolDirectoryRequestParameters.MatchTypeAny,
                FilterType = SymbolDirectoryRequestParameters.FilterTypeEntityTypeExcludeList };
            request.EntityTypeList.Add((BriroVio.ContentPlatform.ContentGatewayApi.Consts.EntityTypeEnum)2);
            Assert.Equal(StatusCode.Normal, ContentGatewayClient.Symbols.PostRequest(client, new RequestId(6), request));
            response = new GetSymbols.ResponseParameters();
            Assert.Equal(StatusCode.Normal, ContentGatewayClient.Symbols.Deserialize(client, client.Next<HeapMessage>(), response));
            Assert.Equal("Symbol One|Symbol Two", string.Join("|", response.SymbolResponseList.Select(s => s.MatchData)));
        }

        /// <summary>
        /// Base time-series request for table 1 with at most two field sets per page; callers add
        /// periods or a series type.
        /// </summary>
        private static TimeSeriesRequestParameters Series(string symbol)
        {
            TimeSeriesRequestParameters request = new TimeSeriesRequestParameters { MaxFieldSets = 2 };
            request.SymbolId.TableNumber = 1;
            request.SymbolId.Symbol = symbol;
            return request;
        }

        [Fact]
        public void HistoryIntradayAndTicksInPages()
        {
            TimeSeriesRequestParameters request = Series("SYM1");
            // The period runs from local date 2024-01-03 to infinity. With MaxFieldSets 2, the
            // four daily bars need more than one page, so GetFirst returns Pending and GetNext
            // with the same cookie returns Success. By then the same history object holds all four
            // bars.
            request.PeriodList.Add(new Period { PeriodType = PeriodTypeEnum.PeriodTypeLocalDateTime, DateTime = new DateTime(2024, 1, 3, 0, 0, 0) });
            request.PeriodList.Add(new Period { PeriodType = PeriodTypeEnum.PeriodTypeInfinity });
            TimeSeriesCookie cookie = new TimeSeriesCookie();
            GetHistory.ResponseParameters history = new GetHistory.ResponseParameters();
            Assert.Equal(StatusCode.Pending, ContentGatewayClient.History.SendGetFirstRequest(client, request, cookie, history));
            Assert.Equal(StatusCode.Success, ContentGatewayClient.History.SendGetNextRequest(client, cookie, history));
            Assert.Equal(new[] { "101.50", "100.00", "98.25", "98.75" }, history.FieldSetList.Select(b => b.ClosePrice.ToString()));
            Assert.Equal(new Date(2024, 1, 8), history.FieldSetList[3].Date);

            request = Series("SYM1");
            // Weekly bars for SYM1 fit in one page of two, so GetFirst returns Success directly
            // and the cookie is not used again.
            request.SeriesType = SeriesTypeEnum.HistorySeriesTypeWeekly;
            history = new GetHistory.ResponseParameters();
            Assert.Equal(StatusCode.Success, ContentGatewayClient.History.SendGetFirstRequest(client, request, new TimeSeriesCookie(), history));
            // Each bar is formatted as date, open, high, low, close and total volume.
            Assert.Equal(new[] { "2024-01-02 99.00 102.00 98.00 98.25 46000", "2024-01-08 98.25 99.00 97.50 98.75 11000" }, history.FieldSetList.Select(b =>
                b.Date.Year + "-" + b.Date.Month.ToString("00") + "-" + b.Date.Day.ToString("00") + " " + b.OpenPrice + " " + b.HighPrice + " " + b.LowPrice + " " + b.ClosePrice + " " + b.TotalVolume));

            request = Series("SYM1");
            // A data-point count period of 2 returns two intraday bars, which fit in one page.
            request.PeriodList.Add(new Period { PeriodType = PeriodTypeEnum.PeriodTypeDataPointCount, Count = 2 });
            GetIntraday.ResponseParameters intraday = new GetIntraday.ResponseParameters();
            Assert.Equal(StatusCode.Success, ContentGatewayClient.Intraday.SendGetFirstRequest(client, request, new TimeSeriesCookie(), intraday));
            Assert.Equal(new[] { "100.30", "100.55" }, intraday.FieldSetList.Select(b => b.ClosePrice.ToString()));

            GetTicks.ResponseParameters ticks = new GetTicks.ResponseParameters();
            cookie = new TimeSeriesCookie();
            // With no period, SYM1 has three ticks, more than MaxFieldSets, so the ticks also take
            // a GetFirst that returns Pending and a GetNext that returns Success.
            Assert.Equal(StatusCode.Pending, ContentGatewayClient.Ticks.SendGetFirstRequest(client, Series("SYM1"), cookie, ticks));
            Assert.Equal(StatusCode.Success, ContentGatewayClient.Ticks.SendGetNextRequest(client, cookie, ticks));
            Assert.Equal("100.20 100.25 100.30", string.Join(" ", ticks.FieldSetList.Select(t => t.Price)));
            Assert.Equal("Q", ticks.FieldSetList[2].Exchange);

            Assert.Equal(StatusCode.Normal, ContentGatewayClient.History.PostGetFirstRequest(client, new RequestId(7), Series("SYM1")));
            history = new GetHistory.ResponseParameters();
            // A posted GetFirst is decoded from the queued message with a fresh cookie; here
            // Deserialize returns Success with two field sets.
            Assert.Equal(StatusCode.Success, ContentGatewayClient.History.Deserialize(client, client.Next<HeapMessage>(), new TimeSeriesCookie(), history));
            Assert.Equal(2, history.FieldSetList.Count);
        }

        [Fact]
        public void MetaData()
        {
            PermissionInfo permissionInfo = new PermissionInfo();
            Assert.Equal(StatusCode.StatusCodeSuccess, ContentGatewayClient.MetaData.GetPermissionInfo(client, permissionInfo));
            Assert.Equal("Delayed Equities", permissionInfo.PermissionLevelInfo[1][1].Name);

            List<RelationshipInfo> relationships = new List<RelationshipInfo>();
            Assert.Equal(StatusCode.StatusCodeSuccess, ContentGatewayClient.MetaData.GetRelationshipInfoList(client, 0, relationships));
            Assert.Equal("REL_OPTIONS REL_NEWS", string.Join(" ", relationships.Select(r => r.CodeIdentifier)));

            // The universal field helpers are reset before the lookups. They can then be found by
            // numeric id, by name and as a whole array, and field 311, which the symbol search
            // used, is registered as FID_NAME.
            ContentGatewayClient.MetaData.ResetLoadUniversalFieldHelper(client);
            Assert.Equal("Bid size at the gateway", ContentGatewayClient.MetaData.GetUniversalFieldHelper(client, 1).Description);
            Assert.Equal(311, ContentGatewayClient.MetaData.GetUniversalFieldHelper(client, "FID_NAME").FieldId);
            Assert.Equal(312, ContentGatewayClient.MetaData.GetUniversalFieldHelperArray(client).Length);

            List<TableInfo> tables = new List<TableInfo>();
            Assert.Equal(StatusCode.StatusCodeSuccess, ContentGatewayClient.MetaData.GetTableInfoList(client, 0, tables));
            Assert.Equal("Equities Exchanges", string.Join(" ", tables.Select(t => t.TableName)));

            TableSpecification specification = new TableSpecification();
            // Table 1's specification lists its fields in order; the second one, Name, must be a
            // text string.
            Assert.Equal(StatusCode.StatusCodeSuccess, ContentGatewayClient.MetaData.GetTableSpecification(client, 0, 1, specification));
            Assert.Equal("Symbol Name Trade", string.Join(" ", specification.FieldSpecificationList.Select(f => f.name)));
            Assert.Equal(DatabaseFieldType.TypeTextString, specification.FieldSpecificationList[1].type);

            // Exchange info is reset before the time zone is looked up by exchange code.
            ContentGatewayClient.MetaData.ResetLoadExchangeInfoMap(client);
            Assert.Equal("America/New_York", ContentGatewayClient.MetaData.GetExchangeTimeZone(client, "NYSE"));
        }

        [Fact]
        public void ConflationSubscriptionAndGatewayInfo()
        {
            // A full realtime subscription to SYM2 and a subscription to table 37 give the client
            // two cookies to check against the subscription info below. The status codes of these
            // two calls are not asserted.
            GetEqual.RequestParameters request = new GetEqual.RequestParameters { SymbolId = new SymbolId(1, "SYM2") };
            request.SubscribeParameters.Type = SubscribeParameters.TypeEnum.TypeFull;
            RealtimeResponseParameters response = new RealtimeResponseParameters();
            ContentGatewayClient.Equal.SendRequest(client, request, response);
            long tableCookie = 0;
            SubscribeTableParameters table = new SubscribeTableParameters();
            table.TableNumberList.Add(37);
            client.SubscribeToTable(table, ref tableCookie);

            Assert.Equal(StatusCode.Normal, client.UpdateSubscriptionConflationParameters(response.SubscriptionCookie, new ConflationParameters { Type = ConflationType.ConflationTypeNone, Interval = 500 }));
            Assert.Equal(StatusCode.Normal, client.UpdateClientConflationParameters(new ClientConflationParameters { BandwidthThreshold = 64000 }));
            // The server keeps conflation settings keyed by the subscription cookie cast to uint.
            // The client-wide bandwidth setting is found under uint.MaxValue, as the next
            // assertion shows.
            Assert.Equal("type 0 interval 500", gateway.Server.ConflationOf((uint)response.SubscriptionCookie));
            Assert.Equal("bandwidth threshold 64000", gateway.Server.ConflationOf(uint.MaxValue));

            SubscriptionInfo info = new SubscriptionInfo();
            Assert.Equal(StatusCode.Normal, client.GetSubscriptionInfo(255, info));
            // The info maps hold cookies as int, so the long cookies are cast before comparing.
            Assert.Equal((int)response.SubscriptionCookie, info.SymbolSubscriptionMap[new SymbolId(1, "SYM2")]);
            Assert.Equal((int)tableCookie, info.TableSubscriptionMap[37]);

            ContentGatewayInfo gatewayInfo = new ContentGatewayInfo();
            Assert.Equal(StatusCode.Normal, client.GetContentGatewayInfo(gatewayInfo));
            Assert.Equal("1.0-stand-in", gatewayInfo.Version);
            Assert.True(gatewayInfo.IsNewsServerServiceAvailable);
            Assert.Equal(new byte[] { 0, 1 }, gatewayInfo.PermissionLevelList);
            Assert.Equal(new[] { 250, 1000 }, gatewayInfo.ConflationInfo.ConflationIntervalList);
            Assert.Equal(Environment.MachineName, gatewayInfo.SystemInfo.ComputerName);
        }

        [Fact]
        public void PushedHeartbeatsConflationChangesAndToken()
        {
            // Heartbeats arrive without any request; the first DateTime taken must be initialized.
            Assert.True(client.Next<DateTime>().Initialized);
            // The command's arguments reach OnFeedConflationChange as table 1 and interval 1000;
            // the dynamic command below reaches OnDynamicConflationChange as cookie 7 and interval
            // 1000.
            gateway.Server.Command("conflation feed 0 1 250 1000");
            Assert.Equal("1 1000", client.Next<string>());
            gateway.Server.Command("conflation dynamic 7 250 500 1000");
            Assert.Equal("7 1000", client.Next<string>());
            gateway.Server.Command("token");
            // The token answer shows up only in gateway.Reports, so the test polls it every 100 ms
            // for up to 10 seconds before the final assertion.
            System.DateTime end = System.DateTime.Now.AddSeconds(10);
            while (!gateway.Reports.Contains("token user answered") && System.DateTime.Now < end)
            {
                Thread.Sleep(100);
            }
            Assert.Contains("token user answered", gateway.Reports);
        }

        [Fact]
        public void QueryErrors()
        {
            // A client that never connected returns NotLoggedOn from a history request instead of
            // throwing.
            ContentGatewayClient notConnected = new ContentGatewayClient(application);
            Assert.Equal(StatusCode.NotLoggedOn, ContentGatewayClient.History.SendGetFirstRequest(notConnected, Series("SYM1"), new TimeSeriesCookie(), new GetHistory.ResponseParameters()));

            TimeSeriesRequestParameters badPeriod = Series("SYM1");
            // Period type 99 is outside the defined values, so the request is refused with
            // RequestValueOutOfRange.
            badPeriod.PeriodList.Add(new Period { PeriodType = (PeriodTypeEnum)99 });
            Assert.Equal(StatusCode.StatusCodeRequestValueOutOfRange, ContentGatewayClient.History.SendGetFirstRequest(client, badPeriod, new TimeSeriesCookie(), new GetHistory.ResponseParameters()));

            // An empty message tagged with the symbol response type is refused by the news decoder
            // with InvalidData.
            HeapMessage wrongType = new HeapMessage(new byte[0], 0, new RequestId(), GetSymbolsResponse.MessageType, false);
            Assert.Equal(StatusCode.StatusCodeInvalidData, ContentGatewayClient.NewsStories.Deserialize(client, wrongType, new NewsResponseParameters()));

            // Table 99 is not one of the gateway's tables, so the specification lookup returns
            // InvalidTable.
            Assert.Equal(StatusCode.StatusCodeInvalidTable, ContentGatewayClient.MetaData.GetTableSpecification(client, 0, 99, new TableSpecification()));
        }
    }
}
