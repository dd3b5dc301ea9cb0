// Stand-in for the content gateway: news, symbol directory, time series, metadata, subscription
// and gateway info, conflation, heartbeats and the system-request token. Each request is read as
// the client's code writes it, and each reply is computed from the data file.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Threading;
using BriroVio.Middleware;
using BriroVio.Middleware.BrivaTec;
using BriroVio.Middleware.Database;
using BriroVio.Middleware.FieldTypes;
using BriroVio.Middleware.GenericMessage;
using BriroVio.Middleware.Misc;
using BriroVio.Middleware.Service;
using BriroVio.Middleware.System;
using BriroVio.ContentPlatform.ContentGatewayApi;
using BriroVio.ContentPlatform.ContentGatewayApi.Common;
using BriroVio.ContentPlatform.ContentGatewayApi.Consts;
using BriroVio.ContentPlatform.ContentGatewayApi.RequestParameters;
using BriroVio.ContentPlatform.ContentGatewayApi.TimeSeries;
using DateTime = BriroVio.Middleware.FieldTypes.DateTime;
using Record = System.Collections.Generic.SortedDictionary<int, BriroVio.Middleware.FieldTypes.IFieldType>;

namespace BriroVio.ContentGatewayServer
{
    public partial class GatewayServer
    {
        private Timer heartbeatTimer;

        private static System.DateTime Time(string text)
        {
            return System.DateTime.Parse(text, CultureInfo.InvariantCulture);
        }

        private static Rational Number(string text)
        {
            Rational value = new Rational();
            value.FromString(text);
            return value;
        }

        /// <summary>
        /// Sends a heartbeat to every logged-on connection at the interval of the data file.
        /// </summary>
        private void StartHeartbeats()
        {
            List<string[]> heartbeat = Data.All("heartbeat");
            if (heartbeat.Count > 0)
            {
                int period = int.Parse(heartbeat[0][1]);
                heartbeatTimer = new Timer(s =>
                {
                    MessageBuilder body = new MessageBuilder();
                    new DateTime(System.DateTime.UtcNow).SerializeLengthAndBody(body);
                    SendToAll(body, HeartbeatMessage.MessageType);
                }, null, period, period);
            }
        }

        /// <summary>
        /// The conflation parameters a client set for a subscription cookie (uint.MaxValue: for
        /// the client itself).
        /// </summary>
        public string ConflationOf(uint cookie)
        {
            return Connections().Select(c => c.ConflationOf(cookie)).FirstOrDefault(c => c != null);
        }

        private void SendToAll(MessageBuilder body, int messageType)
        {
            foreach (Connection connection in Connections().Where(c => c.UserId != null))
            {
                connection.Send(new HeapMessage(body.Message, body.Length, new RequestId(), messageType, false));
            }
        }

        /// <summary>
        /// A news story typed on the console: "news symbol headline".
        /// </summary>
        private void PublishNews(string[] words)
        {
            string[] story = new string[] { "news", words[1], System.DateTime.Now.ToString("s", CultureInfo.InvariantCulture) }.Concat(words.Skip(2)).ToArray();
            lock (Data)
            {
                Data.All("news").Add(story);
            }
            foreach (Connection connection in Connections())
            {
                connection.PublishNews(story);
            }
        }

        /// <summary>
        /// Conflation changes typed on the console: "conflation feed level table previous interval"
        /// or "conflation dynamic cookie ideal previous interval".
        /// </summary>
        private void PublishConflation(string[] words)
        {
            MessageBuilder body = new MessageBuilder();
            uint[] values = words.Skip(2).Select(uint.Parse).ToArray();
            if (words[1] == "feed")
            {
                MessageBase.SerializeMessageHeader(body, 4);
                new Reference<byte>(new Field<byte>((byte)FeedConflationMessageFieldIds.PermissionLevel, FieldType.Byte), (byte)values[0]).SerializeFieldIdHeaderBody(body);
                new Reference<ushort>(new Field<ushort>((byte)FeedConflationMessageFieldIds.TableId, FieldType.UnsignedShort), (ushort)values[1]).SerializeFieldIdHeaderBody(body);
                new Reference<uint>(new Field<uint>((byte)FeedConflationMessageFieldIds.PreviousConflationInterval, FieldType.UnsignedInt), values[2]).SerializeFieldIdHeaderBody(body);
                new Reference<uint>(new Field<uint>((byte)FeedConflationMessageFieldIds.ConflationInterval, FieldType.UnsignedInt), values[3]).SerializeFieldIdHeaderBody(body);
                SendToAll(body, FeedConflationInfo.MessageType);
            }
            else
            {
                MessageBase.SerializeMessageHeader(body, 6);
                new Reference<uint>(DynamicConflationInfoMessage.subscriptionCookie, values[0]).SerializeFieldIdHeaderBody(body);
                new Reference<uint>(DynamicConflationInfoMessage.idealConflationInterval, values[1]).SerializeFieldIdHeaderBody(body);
                new Reference<uint>(DynamicConflationInfoMessage.previousConflationInterval, values[2]).SerializeFieldIdHeaderBody(body);
                new Reference<uint>(DynamicConflationInfoMessage.conflationInterval, values[3]).SerializeFieldIdHeaderBody(body);
                new Reference<byte>(DynamicConflationInfoMessage.idealConflationType, (byte)ConflationType.ConflationTypeNone).SerializeFieldIdHeaderBody(body);
                new Reference<byte>(DynamicConflationInfoMessage.conflationType, (byte)ConflationType.ConflationTypeNone).SerializeFieldIdHeaderBody(body);
                SendToAll(body, DynamicConflationInfo.MessageType);
            }
        }

        internal partial class Connection
        {
            private readonly Dictionary<uint, string> conflation = new Dictionary<uint, string>();

            /// <summary>
            /// Answers the requests of this file; false for a type it does not serve.
            /// </summary>
            private bool Query(HeapMessage message, MessageValidator validator)
            {
                MessageBuilder body = new MessageBuilder();
                StatusCode status = StatusCode.StatusCodeSuccess;
                lock (server.Data)
                try
                {
                    switch (message.MessageType)
                    {
                        case MessageTypes.GatewayRequestGetNewsStories:
                            News(message, validator);
                            return true;
                        case MessageTypes.GatewayRequestGetSymbols:
                            Symbols(validator, body);
                            break;
                        case MessageTypes.GatewayRequestGetFirstHistory:
                        case MessageTypes.GatewayRequestGetNextHistory:
                        case MessageTypes.GatewayRequestGetFirstIntraday:
                        case MessageTypes.GatewayRequestGetNextIntraday:
                        case MessageTypes.GatewayRequestGetFirstTicks:
                        case MessageTypes.GatewayRequestGetNextTicks:
                            status = TimeSeries(message.MessageType, validator, body);
                            break;
                        case MessageTypes.GatewayRequestGetUniversalFieldHelperMap:
                            List<string[]> fields = server.Data.All("field");
                            body.AppendUShort((ushort)fields.Count);
                            foreach (string[] field in fields)
                            {
                                body.AppendUShort(ushort.Parse(field[1]));
                                body.AppendUShort(ushort.Parse(field[1]), Endian.Big);
                                body.AppendString(field[4]);
                                body.AppendString(field[5]);
                                body.AppendString(GatewayData.Text(field, 6));
                                body.AppendByte(byte.Parse(field[2]), Endian.Big);
                                body.AppendUInt(uint.Parse(field[3]), Endian.Big);
                            }
                            break;
                        case MessageTypes.GatewayRequestGetTableInfoList:
                            List<string[]> tables = server.Data.All("table");
                            body.AppendUShort((ushort)tables.Count, Endian.Big);
                            foreach (string[] table in tables)
                            {
                                body.AppendUShort(ushort.Parse(table[1]), Endian.Big);
                                body.AppendString(GatewayData.Text(table, 4));
                                body.AppendString(table[3]);
                                body.AppendByte(byte.Parse(table[2]), Endian.Big);
                            }
                            break;
                        case MessageTypes.GatewayRequestGetTableSpecification:
                            validator.ValidateByteCopy();
                            int tableNumber = validator.ValidateUnsignedBinaryIntegralShort();
                            string[] spec = server.Data.All("spec").FirstOrDefault(s => int.Parse(s[1]) == tableNumber);
                            if (spec == null)
                            {
                                status = StatusCode.StatusCodeInvalidTable;
                                break;
                            }
                            GatewayWriter.WriteTableSpecification(body, spec[2], Fields(spec));
                            break;
                        case MessageTypes.GatewayRequestGetPermissionInfo:
                            for (int level = 0; level < 2; level++)
                            {
                                List<string[]> permissions = server.Data.All("permission").Where(p => int.Parse(p[1]) == level).ToList();
                                body.AppendByte((byte)permissions.Count);
                                foreach (string[] permission in permissions)
                                {
                                    body.AppendUShort(ushort.Parse(permission[2]));
                                    body.AppendByte((byte)PermissionInfo.PermissionIdInfo.TypeEnum.TypeAllFields);
                                    body.AppendString(GatewayData.Text(permission, 3));
                                }
                            }
                            body.AppendByte(PermissionInfoMessage.FlagNone);
                            break;
                        case MessageTypes.GatewayRequestGetRelationshipInfoList:
                            uint context = validator.ValidateUnsignedBinaryIntegralInt();
                            List<string[]> relationships = server.Data.All("relationship").Where(r => uint.Parse(r[2]) == context).ToList();
                            body.AppendUShort((ushort)relationships.Count);
                            foreach (string[] relationship in relationships)
                            {
                                body.AppendUShort(ushort.Parse(relationship[1]), Endian.Big);
                                body.AppendUInt(context, Endian.Big);
                                body.AppendString(GatewayData.Text(relationship, 4));
                                body.AppendString(relationship[3]);
                            }
                            break;
                        case MessageTypes.GatewayRequestGetSubscriptionInfo:
                            SubscriptionInfo(body);
                            break;
                        case MessageTypes.GatewayRequestGetServerInfo:
                            GatewayInfo(body);
                            break;
                        case MessageTypes.GatewayRequestUpdateSubscriptionConflationParameters:
                            uint cookie = validator.ValidateUnsignedBinaryIntegralInt();
                            conflation[cookie] = Conflation(validator);
                            break;
                        case MessageTypes.GatewayRequestUpdateClientConflationParameters:
                            MessageStorage storage = new MessageStorage();
                            Field<uint> bandwidthThreshold = new Field<uint>(1, FieldType.UInt);
                            storage.Deserialize(validator, new Dictionary<byte, IGenericField> { { 1, bandwidthThreshold } });
                            conflation[uint.MaxValue] = "bandwidth threshold " + storage.Get(bandwidthThreshold);
                            break;
                        default:
                            return false;
                    }
                }
                catch (MiddlewareException exception)
                {
                    status = exception.StatusCode;
                }
                Reply(message, status == StatusCode.StatusCodeSuccess || status == StatusCode.StatusCodePending ? body : null, status);
                return true;
            }

            internal string ConflationOf(uint cookie)
            {
                string parameters;
                return conflation.TryGetValue(cookie, out parameters) ? parameters : null;
            }

            private static string Conflation(MessageValidator validator)
            {
                byte type = validator.ValidateUnsignedBinaryIntegralByte();
                bool dynamic = validator.ValidateBoolean();
                return "type " + type + (dynamic ? " dynamic" : "") + (type != (byte)ConflationType.Tick ? " interval " + (int)validator.ValidateUnsignedBinaryIntegralInt() : "");
            }

            private class NewsQuery
            {
                internal string Query;
                internal System.DateTime? From, To;
                internal string Symbol;

                internal bool IsMatch(string[] story)
                {
                    System.DateTime time = Time(story[2]);
                    return GatewayData.Text(story, 3).IndexOf(Query, StringComparison.OrdinalIgnoreCase) >= 0
                        && (From == null || time.Date >= From) && (To == null || time.Date <= To)
                        && (Symbol.Length == 0 || story[1] == Symbol);
                }
            }

            private readonly Dictionary<uint, NewsQuery> newsSubscriptions = new Dictionary<uint, NewsQuery>();

            private static void WriteStory(MessageBuilder messageBuilder, string[] story, IList<int> fieldIds)
            {
                messageBuilder.AppendString(story[1]);
                Record fields = new Record();
                fields[523] = new DateTime(Time(story[2]));
                fields[524] = GatewayData.ParseField(524, GatewayData.Text(story, 3));
                GatewayWriter.WriteFieldData(messageBuilder, fields.Where(f => fieldIds.Count == 0 || fieldIds.Contains(f.Key)));
                messageBuilder.AppendUShort(1);
                messageBuilder.AppendUShort(1); // permission id
            }

            /// <summary>
            /// Stories matching the query, newest first, in replies of MaxRecordsPerResponse.
            /// </summary>
            private void News(HeapMessage message, MessageValidator validator)
            {
                validator.ValidateByteCopy();
                NewsQuery query = new NewsQuery { Query = validator.ValidateString() };
                byte dates = validator.ValidateUnsignedBinaryIntegralByte();
                for (int flag = 1; flag <= 2; flag++)
                {
                    if ((dates & flag) != 0)
                    {
                        Date date = new Date();
                        date.DeserializeLengthAndBody(validator);
                        System.DateTime day = new System.DateTime(date.Year, date.Month, date.Day);
                        if (flag == 1) query.From = day; else query.To = day;
                    }
                }
                query.Symbol = validator.ValidateString();
                int numberOfRecords = validator.ValidateUnsignedBinaryIntegralShort();
                List<int> fieldIds = new List<int>();
                FieldIdListSerializer.Deserialize(validator, fieldIds, true);
                byte flags = validator.ValidateUnsignedBinaryIntegralByte();
                validator.ValidateUnsignedBinaryIntegralByte(); // permission level
                int perResponse = Math.Max(1, (int)validator.ValidateUnsignedBinaryIntegralByte());
                List<string[]> stories = server.Data.All("news").Where(query.IsMatch).OrderByDescending(s => Time(s[2])).Take(numberOfRecords).ToList();
                uint cookie = uint.MaxValue;
                if ((flags & NewsRequestParameters.FlagSubscribe) != 0)
                {
                    cookie = server.NewCookie();
                    lock (newsSubscriptions)
                    {
                        newsSubscriptions[cookie] = query;
                    }
                }
                for (int first = 0; first == 0 || first < stories.Count; first += perResponse)
                {
                    MessageBuilder body = new MessageBuilder();
                    body.AppendByte(ProtocolVersion);
                    List<string[]> chunk = stories.Skip(first).Take(perResponse).ToList();
                    body.AppendUShort((ushort)chunk.Count);
                    foreach (string[] story in chunk)
                    {
                        WriteStory(body, story, fieldIds);
                    }
                    body.AppendUInt(cookie);
                    Reply(message, body, first + perResponse < stories.Count ? StatusCode.StatusCodePending : StatusCode.StatusCodeSuccess);
                }
            }

            internal void PublishNews(string[] story)
            {
                List<uint> cookies;
                lock (newsSubscriptions)
                {
                    cookies = newsSubscriptions.Where(s => s.Value.IsMatch(story)).Select(s => s.Key).ToList();
                }
                if (cookies.Count > 0)
                {
                    MessageBuilder body = new MessageBuilder();
                    body.AppendByte(0); // flags
                    WriteStory(body, story, new List<int>());
                    body.AppendUShort(1); // update id
                    body.AppendUInt((uint)cookies.Count, Endian.Big);
                    foreach (uint cookie in cookies)
                    {
                        body.AppendUInt(cookie, Endian.Big);
                    }
                    Send(new HeapMessage(body.Message, body.Length, new RequestId(), NewsUpdate.MessageType, false));
                }
            }

            /// <summary>
            /// Directory entries whose match data holds the search string (or equals it), within
            /// the entity type filter.
            /// </summary>
            private void Symbols(MessageValidator validator, MessageBuilder body)
            {
                validator.ValidateByteCopy();
                byte filterType = validator.ValidateUnsignedBinaryIntegralByte();
                List<int> entityTypes = new List<int>();
                if (filterType != SymbolDirectoryRequestParameters.FilterTypeFull)
                {
                    for (int count = validator.ValidateUnsignedBinaryIntegralShort(); count > 0; count--)
                    {
                        entityTypes.Add(validator.ValidateUnsignedBinaryIntegralByte());
                    }
                }
                byte matchType = validator.ValidateUnsignedBinaryIntegralByte();
                ushort fieldId = validator.ValidateUnsignedBinaryIntegralShort();
                string search = validator.ValidateString();
                List<string[]> found = server.Data.All("directory").Where(d =>
                    (filterType == SymbolDirectoryRequestParameters.FilterTypeFull
                        || entityTypes.Contains(int.Parse(d[3])) == (filterType == SymbolDirectoryRequestParameters.FilterTypeEntityTypeIncludeList))
                    && (matchType == SymbolDirectoryRequestParameters.MatchTypeExact
                        ? string.Equals(GatewayData.Text(d, 4), search, StringComparison.OrdinalIgnoreCase)
                        : GatewayData.Text(d, 4).IndexOf(search, StringComparison.OrdinalIgnoreCase) >= 0)).ToList();
                body.AppendByte(2, Endian.Big); // version
                body.AppendUShort(fieldId);
                body.AppendUShort((ushort)found.Count);
                foreach (string[] entry in found)
                {
                    GatewayWriter.WriteSymbolId(body, int.Parse(entry[1]), entry[2], false);
                    body.AppendByte(byte.Parse(entry[3]));
                    body.AppendUShort(0);
                    body.AppendString(GatewayData.Text(entry, 4));
                }
            }

            /// <summary>
            /// The rows combined into bars of the requested series type: calendar weeks or months
            /// of days, or that many minutes; a last column counts the rows of each bar.
            /// </summary>
            private static IEnumerable<string[]> Bars(IEnumerable<string[]> rows, TimeSeriesRequestParameters request)
            {
                int minutes = request.SeriesType == SeriesTypeEnum.IntradaySeriesType_5_Minute ? 5
                    : request.SeriesType == SeriesTypeEnum.IntradaySeriesTypeSpecifiedMinute ? request.SpecifiedInterval : 1;
                Func<System.DateTime, System.DateTime> start = time => time.Date.AddMinutes(Math.Floor(time.TimeOfDay.TotalMinutes / minutes) * minutes);
                if (request.SeriesType == SeriesTypeEnum.HistorySeriesTypeWeekly)
                {
                    start = time => time.Date.AddDays(-(((int)time.DayOfWeek + 6) % 7));
                }
                if (request.SeriesType == SeriesTypeEnum.HistorySeriesTypeMonthly)
                {
                    start = time => new System.DateTime(time.Year, time.Month, 1);
                }
                Func<string, decimal> value = text => decimal.Parse(text, CultureInfo.InvariantCulture);
                return rows.GroupBy(row => start(Time(row[3]))).Select(bar => bar.First().Take(5).Concat(new[] {
                    bar.Max(row => value(row[5])).ToString(CultureInfo.InvariantCulture),
                    bar.Min(row => value(row[6])).ToString(CultureInfo.InvariantCulture),
                    bar.Last()[7],
                    bar.Sum(row => value(row[8])).ToString(CultureInfo.InvariantCulture),
                    bar.Count().ToString(CultureInfo.InvariantCulture) }).ToArray()).ToList();
            }

            /// <summary>
            /// One page of bars, ticks or intraday bars, from where the cookie says the last page
            /// stopped; Pending while more remain.
            /// </summary>
            private StatusCode TimeSeries(int type, MessageValidator validator, MessageBuilder body)
            {
                validator.SetMessageVersion(validator.ValidateUnsignedBinaryIntegralByte());
                TimeSeriesCookie cookie = new TimeSeriesCookie();
                bool isFirst = type == MessageTypes.GatewayRequestGetFirstHistory || type == MessageTypes.GatewayRequestGetFirstIntraday
                    || type == MessageTypes.GatewayRequestGetFirstTicks;
                if (isFirst)
                {
                    cookie.RequestParameters.Deserialize(validator);
                }
                else
                {
                    cookie.Deserialize(validator);
                }
                TimeSeriesRequestParameters request = cookie.RequestParameters;
                string keyword = type <= MessageTypes.GatewayRequestGetNextHistory ? "history" : type <= MessageTypes.GatewayRequestGetNextIntraday ? "intraday" : "tick";
                IEnumerable<string[]> series = server.Data.All(keyword).Where(b => int.Parse(b[1]) == request.SymbolId.TableNumber && b[2] == request.SymbolId.Symbol)
                    .OrderBy(b => Time(b[3]));
                if (keyword != "tick")
                {
                    series = Bars(series, request);
                }
                for (int i = 0; i < request.PeriodList.Count; i++)
                {
                    Period period = request.PeriodList[i];
                    switch (period.PeriodType)
                    {
                        case PeriodTypeEnum.PeriodTypeLocalDateTime:
                        case PeriodTypeEnum.PeriodTypeUtcDateTime:
                            System.DateTime bound = period.DateTime.GetSystemDateTime();
                            series = i == 0 ? series.Where(b => Time(b[3]) >= bound) : series.Where(b => Time(b[3]) <= bound);
                            break;
                        case PeriodTypeEnum.PeriodTypeTradingDayCount:
                        case PeriodTypeEnum.PeriodTypeDataPointCount:
                            int count = period.Count;
                            series = series.Reverse().Take(count).Reverse();
                            break;
                    }
                }
                List<string[]> all = series.ToList();
                if ((request.Flags & TimeSeriesRequestParameters.FlagReverse) != 0)
                {
                    all.Reverse();
                }
                int start = cookie.DataPointAddress.SequenceNumber;
                List<string[]> page = all.Skip(start).Take(Math.Max(1, request.MaxFieldSets)).ToList();
                cookie.DataPointAddress.SequenceNumber = start + page.Count;
                cookie.DataPointAddress.DateTime.Set(page.Count > 0 ? Time(page[page.Count - 1][3]) : System.DateTime.Now);
                MessageBuilder writer = new MessageBuilder();
                writer.SetMessageVersion(2);
                writer.AppendByte(2); // stream version
                cookie.Serialize(writer);
                writer.AppendUShort((ushort)page.Count);
                foreach (string[] bar in page)
                {
                    System.DateTime time = Time(bar[3]);
                    if (keyword == "history")
                    {
                        writer.AppendByte(HistoryBar.HistoryBarTotalVolume);
                        new Date(time.Year, time.Month, time.Day).Serialize(writer, Date.GetMaxSerializedBodyLength());
                        foreach (int index in new[] { 4, 5, 6, 7, 8 })
                        {
                            Number(bar[index]).Serialize(writer, Rational.GetMaxSerializedLength(8));
                        }
                    }
                    else if (keyword == "intraday")
                    {
                        new DateTime(time.Year, time.Month, time.Day, time.Hour, time.Minute, time.Second).Serialize(writer, DateTime.GetMaxSerializedBodyLength(false));
                        Rational value = Number(bar[7]);
                        value.Multiply(Number(bar[8]));
                        foreach (Rational price in new[] { Number(bar[4]), Number(bar[5]), Number(bar[6]), Number(bar[7]), Number(bar[7]), value, Number(bar[8]) })
                        {
                            price.Serialize(writer, Rational.GetMaxSerializedLength(8));
                        }
                        writer.AppendUInt(uint.Parse(bar[9])); // tick count
                        writer.AppendByte(0); // flag
                    }
                    else
                    {
                        writer.AppendByte((byte)TickTypeEnum.TickTypeTrade);
                        writer.AppendByte((byte)System.DateTime.Now.Day);
                        new Time(time.Hour, time.Minute, time.Second).Serialize(writer, BriroVio.Middleware.FieldTypes.Time.GetMaxSerializedBodyLength(true));
                        Number(bar[4]).Serialize(writer, Rational.GetMaxSerializedLength(8));
                        writer.AppendString(bar[6]);
                        Number(bar[5]).Serialize(writer, Rational.GetMaxSerializedLength(8));
                        writer.AppendUShort((ushort)(start + page.IndexOf(bar)));
                    }
                }
                body.AppendBytes(writer.Message, 0, writer.Length);
                return cookie.DataPointAddress.SequenceNumber < all.Count ? StatusCode.StatusCodePending : StatusCode.StatusCodeSuccess;
            }

            private void SubscriptionInfo(MessageBuilder body)
            {
                List<KeyValuePair<uint, Subscription>> all;
                lock (subscriptions)
                {
                    all = subscriptions.ToList();
                }
                List<KeyValuePair<uint, string>> symbols = all.SelectMany(s => s.Value.Symbols.Select(symbol => new KeyValuePair<uint, string>(s.Key, symbol))).ToList();
                body.AppendUInt((uint)symbols.Count, Endian.Big);
                foreach (KeyValuePair<uint, string> symbol in symbols)
                {
                    string[] key = symbol.Value.Split(' ');
                    GatewayWriter.WriteSymbolId(body, int.Parse(key[0]), key[1], false);
                    body.AppendUInt(symbol.Key, Endian.Big);
                }
                List<KeyValuePair<uint, int>> tables = all.SelectMany(s => s.Value.Tables.Select(table => new KeyValuePair<uint, int>(s.Key, table))).ToList();
                body.AppendUShort((ushort)tables.Count, Endian.Big);
                foreach (KeyValuePair<uint, int> table in tables)
                {
                    body.AppendUShort((ushort)table.Value, Endian.Big);
                    body.AppendUInt(table.Key, Endian.Big);
                }
                body.AppendUInt((uint)all.Count(s => s.Value.Feed));
                lock (newsSubscriptions)
                {
                    // One entry a query, with the number of subscriptions to it.
                    List<IGrouping<string, NewsQuery>> queries = newsSubscriptions.Values.GroupBy(query => query.Query).ToList();
                    body.AppendUShort((ushort)queries.Count);
                    foreach (IGrouping<string, NewsQuery> query in queries)
                    {
                        body.AppendString(query.Key);
                        body.AppendUInt((uint)query.Count());
                    }
                }
            }

            private static readonly Field<IList<byte>> conflationTypes = new Field<IList<byte>>(1, new SequenceContentTypeHelper<byte>(FieldType.UnsignedInteger1), FieldTraits.Optional);
            private static readonly Field<bool> dynamicConflation = new Field<bool>(2, FieldType.Boolean, FieldTraits.Optional);
            private static readonly Field<IList<uint>> conflationIntervals = new Field<IList<uint>>(3, new SequenceContentTypeHelper<uint>(FieldType.UnsignedInteger4), FieldTraits.Optional);

            private void GatewayInfo(MessageBuilder body)
            {
                string[] gateway = server.Data.All("gateway")[0];
                SystemInfo systemInfo = new SystemInfo();
                systemInfo.Populate();
                systemInfo.SerializeGeneric(body);
                body.AppendBoolean(server.Data.All("history").Count > 0);
                body.AppendBoolean(server.Data.All("directory").Count > 0);
                body.AppendBoolean(server.Data.All("news").Count > 0);
                body.AppendByte((byte)(gateway.Length - 3));
                foreach (string level in gateway.Skip(3))
                {
                    body.AppendByte(byte.Parse(level));
                }
                body.AppendByte(byte.Parse(gateway[2]), Endian.Big);
                body.AppendString(gateway[1]);
                MessageBase.SerializeMessageHeader(body, 3);
                new Reference<IList<byte>>(conflationTypes, server.Data.All("conflation")[0].Skip(1).Select(byte.Parse).ToList()).SerializeFieldIdHeaderBody(body);
                new Reference<bool>(dynamicConflation, true).SerializeFieldIdHeaderBody(body);
                new Reference<IList<uint>>(conflationIntervals, server.Data.All("interval")[0].Skip(1).Select(uint.Parse).ToList()).SerializeFieldIdHeaderBody(body);
            }
        }
    }
}
