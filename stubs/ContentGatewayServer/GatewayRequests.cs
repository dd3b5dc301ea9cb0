// Stand-in for the content gateway: parses the client's logon, realtime, subscribe and
// unsubscribe messages (mirroring the client's Serialize code) and computes each reply from the
// data, with the client's own classes where they read or hold the values.
using System;
using System.Collections.Generic;
using System.Linq;
using BriroVio.Middleware;
using BriroVio.Middleware.BrivaTec;
using BriroVio.Middleware.FieldTypes;
using BriroVio.Middleware.Service;
using BriroVio.Middleware.System;
using BriroVio.ContentPlatform.ContentGatewayApi.Common;
using BriroVio.ContentPlatform.ContentGatewayApi.Consts;
using BriroVio.ContentPlatform.ContentGatewayApi.RequestParameters;
using Record = System.Collections.Generic.SortedDictionary<int, BriroVio.Middleware.FieldTypes.IFieldType>;

namespace BriroVio.ContentGatewayServer
{
    public partial class GatewayServer
    {
        internal partial class Connection
        {
            private class Subscription
            {
                internal bool Feed;
                internal readonly HashSet<int> Tables = new HashSet<int>();
                internal readonly HashSet<string> Symbols = new HashSet<string>();
            }

            private readonly Dictionary<uint, Subscription> subscriptions = new Dictionary<uint, Subscription>();

            internal bool IsSubscribed(int table, string symbol)
            {
                lock (subscriptions)
                {
                    return subscriptions.Values.Any(s => s.Feed || s.Tables.Contains(table) || s.Symbols.Contains(table + " " + symbol));
                }
            }

            private uint Subscribe(Action<Subscription> what)
            {
                uint cookie = server.NewCookie();
                Subscription subscription = new Subscription();
                what(subscription);
                lock (subscriptions)
                {
                    subscriptions[cookie] = subscription;
                }
                return cookie;
            }

            private void Dispatch(HeapMessage message)
            {
                MessageValidator validator = new MessageValidator(message.Message, message.Length, ProtocolVersion);
                bool isRequest = (message.RequestId.Attributes & RequestId.AttributeOn) != 0;
                switch (isRequest ? message.MessageType : -message.MessageType)
                {
                    case MiddlewareMessageTypes.RouterRequestInternalSyn:
                        Logon(message, validator);
                        break;
                    case MessageTypes.GatewayRequestGetFirst:
                    case MessageTypes.GatewayRequestGetLast:
                    case MessageTypes.GatewayRequestGetNext:
                    case MessageTypes.GatewayRequestGetPrevious:
                    case MessageTypes.GatewayRequestGetEqual:
                    case MessageTypes.GatewayRequestGetMatch:
                    case MessageTypes.GatewayRequestGetMultipleEqual:
                    case MessageTypes.GatewayRequestGetMultipleMatch:
                    case MessageTypes.GatewayRequestGetMultiplePatternMatch:
                    case MessageTypes.GatewayRequestGetMultiplePatternMatchList:
                        Realtime(message, validator);
                        break;
                    case MessageTypes.GatewayRequestSubscribeFeed:
                        validator.ValidateUnsignedBinaryIntegralByte();
                        ReplyCookie(message, Subscribe(s => s.Feed = true));
                        break;
                    case MessageTypes.GatewayRequestSubscribeTable:
                        validator.ValidateUnsignedBinaryIntegralByte();
                        List<int> tables = new List<int>();
                        for (int count = validator.ValidateUnsignedBinaryIntegralShort(); count > 0; count--)
                        {
                            tables.Add(validator.ValidateUnsignedBinaryIntegralShort());
                        }
                        ReplyCookie(message, Subscribe(s => s.Tables.UnionWith(tables)));
                        break;
                    case -MessageTypes.GatewayMessageUnsubscribeAll:
                        lock (subscriptions)
                        {
                            subscriptions.Clear();
                        }
                        lock (newsSubscriptions)
                        {
                            newsSubscriptions.Clear();
                        }
                        break;
                    case -MessageTypes.GatewayMessageUnsubscribeCookieList:
                        for (uint count = validator.ValidateUnsignedBinaryIntegralInt(); count > 0; count--)
                        {
                            uint cookie = validator.ValidateUnsignedBinaryIntegralInt();
                            lock (subscriptions)
                            {
                                subscriptions.Remove(cookie);
                            }
                            lock (newsSubscriptions)
                            {
                                newsSubscriptions.Remove(cookie);
                            }
                        }
                        break;
                    case -MessageTypes.GatewayMessageUnsubscribeCookieSymbolList:
                        UnsubscribeSymbols(validator);
                        break;
                    case -MiddlewareMessageTypes.MonitorMessageSystemState:
                    case -MiddlewareMessageTypes.MonitorMessageEndpointStats:
                    case -MessageTypes.GatewayMessageStats:
                        server.Report(Monitor(message.MessageType, validator));
                        break;
                    case MiddlewareMessageTypes.SystemRequestToken:
                        // the client's answer to the token
                        server.Report("token " + UserId + " answered");
                        break;
                    default:
                        if (isRequest && !TableRequest(message, validator) && !Query(message, validator))
                        {
                            Reply(message, null, StatusCode.StatusCodeNotSupported);
                        }
                        break;
                }
            }

            private void Logon(HeapMessage message, MessageValidator validator)
            {
                validator.ValidateUnsignedBinaryIntegralShort(Endian.EndianLittle);
                // the open-service request: version, service id, 16 reserved bytes
                validator.ValidateByteCopy();
                string serviceId = validator.ValidateString();
                validator.ValidateBytes(16);
                string[] spec = server.Data.All("spec").FirstOrDefault(t => t[2] == serviceId);
                if (spec != null)
                {
                    OpenTable(message, spec);
                    return;
                }
                if (validator.ValidateUnsignedBinaryIntegralByte() != LogonRequest_ClientLogonVersion)
                {
                    // An open-table request whose service id names no table.
                    Reply(message, null, StatusCode.StatusCodeInvalidServiceID);
                    return;
                }
                validator.ValidateBytes(2); // protocol and time-series versions
                string userId = validator.ValidateString();
                string password = validator.ValidateString();
                validator.ValidateString(); // api info
                validator.ValidateUnsignedBinaryIntegralByte(); // user type
                validator.ValidateString(); // executable name
                new SystemInfo().Deserialize(validator);
                validator.ValidateUnsignedBinaryIntegralInt(); // client ip address
                new Uuid().Deserialize(validator);
                long logonFlags = validator.ValidateUnsignedBinaryIntegralInt();

                string expected;
                if (!server.Data.Users.TryGetValue(userId, out expected))
                {
                    Reply(message, null, StatusCode.StatusCodeInvalidUser);
                    return;
                }
                if (expected != password)
                {
                    Reply(message, null, StatusCode.StatusCodeInvalidPassword);
                    return;
                }
                Connection existing = server.Connections().FirstOrDefault(c => c != this && c.UserId == userId);
                if (existing != null)
                {
                    if ((logonFlags & LogonRequest.LogonFlagDisconnectExisting) == 0)
                    {
                        // The user name is in use: the client learns it from the closed socket.
                        Close();
                        return;
                    }
                    existing.Close();
                }
                UserId = userId;

                MessageBuilder body = new MessageBuilder();
                body.AppendString(serviceId);
                body.AppendBytes(new byte[16], 0, 16);
                body.AppendByte(ProtocolVersion);
                body.AppendByte(2); // time-series protocol version
                body.AppendByte(2); // symbol directory protocol version
                new Address(0, 0).Serialize(body);
                body.AppendBoolean(false);
                Reply(message, body, StatusCode.StatusCodeSuccess);
            }

            private const byte LogonRequest_ClientLogonVersion = LogonRequest.ClientLogonVersion;

            private static KeyValuePair<int, string> ReadSymbolId(MessageValidator validator)
            {
                int table = validator.ValidateUnsignedBinaryIntegralShort(Endian.Big);
                return new KeyValuePair<int, string>(table, validator.ValidateString());
            }

            private static List<KeyValuePair<int, string>> ReadSymbolIdList(MessageValidator validator)
            {
                List<KeyValuePair<int, string>> list = new List<KeyValuePair<int, string>>();
                for (int count = validator.ValidateUnsignedBinaryIntegralShort(Endian.Big); count > 0; count--)
                {
                    list.Add(ReadSymbolId(validator));
                }
                return list;
            }

            /// <summary>
            /// Reads what RealtimeRequestParameters.Serialize writes before the request's own part.
            /// </summary>
            private static RealtimeRequestParameters ReadRealtimeRequestParameters(MessageValidator validator)
            {
                RealtimeRequestParameters parameters = new RealtimeRequestParameters();
                parameters.UserContext = validator.ValidateString();
                parameters.PermissionLevel = validator.ValidateUnsignedBinaryIntegralByte();
                parameters.MaxResponseBlocks = validator.ValidateUnsignedBinaryIntegralByte();
                for (int count = validator.ValidateUnsignedBinaryIntegralByte(Endian.Big); count > 0; count--)
                {
                    RequestBlock requestBlock = new RequestBlock();
                    requestBlock.Flags = validator.ValidateUnsignedBinaryIntegralShort(Endian.Big);
                    requestBlock.RelationshipId = validator.ValidateUnsignedBinaryIntegralShort(Endian.Big);
                    FieldIdListSerializer.Deserialize(validator, requestBlock.FieldIdList, true);
                    parameters.RequestBlockList.Add(requestBlock);
                }
                parameters.SubscribeParameters.Type = (SubscribeParameters.TypeEnum)validator.ValidateUnsignedBinaryIntegralByte(Endian.Big);
                if (parameters.SubscribeParameters.Type == SubscribeParameters.TypeEnum.TypeEventTypeFilterIncludeList ||
                    parameters.SubscribeParameters.Type == SubscribeParameters.TypeEnum.TypeEventTypeFilterExcludeList)
                {
                    validator.ValidateBytes(validator.ValidateUnsignedBinaryIntegralShort());
                }
                parameters.Flags = (byte)validator.ValidateUnsignedBinaryIntegralShort();
                if (validator.ValidateUnsignedBinaryIntegralByte() != (byte)BriroVio.ContentPlatform.ContentGatewayApi.ConflationType.Tick)
                {
                    validator.ValidateBoolean();
                    validator.ValidateUnsignedBinaryIntegralInt();
                }
                else
                {
                    validator.ValidateBoolean();
                }
                return parameters;
            }

            /// <summary>
            /// Finds the records that a realtime request asks for; a symbol that is not there
            /// stands with no record.
            /// </summary>
            private List<KeyValuePair<KeyValuePair<int, string>, Record>> Find(int type, MessageValidator validator)
            {
                List<KeyValuePair<int, string>> keys = new List<KeyValuePair<int, string>>();
                Func<int, IEnumerable<string>> symbols = t => server.Data.Tables.ContainsKey(t) ? server.Data.Tables[t].Keys : Enumerable.Empty<string>();
                switch (type)
                {
                    case MessageTypes.GatewayRequestGetFirst:
                    case MessageTypes.GatewayRequestGetLast:
                    {
                        int table = validator.ValidateUnsignedBinaryIntegralShort();
                        int count = validator.ValidateUnsignedBinaryIntegralShort();
                        IEnumerable<string> ordered = type == MessageTypes.GatewayRequestGetFirst ? symbols(table) : symbols(table).Reverse();
                        keys.AddRange(ordered.Take(count).Select(s => new KeyValuePair<int, string>(table, s)));
                        break;
                    }
                    case MessageTypes.GatewayRequestGetNext:
                    case MessageTypes.GatewayRequestGetPrevious:
                    {
                        KeyValuePair<int, string> from = ReadSymbolId(validator);
                        int count = validator.ValidateUnsignedBinaryIntegralShort();
                        IEnumerable<string> ordered = type == MessageTypes.GatewayRequestGetNext
                            ? symbols(from.Key).Where(s => string.CompareOrdinal(s, from.Value) > 0)
                            : symbols(from.Key).Where(s => string.CompareOrdinal(s, from.Value) < 0).Reverse();
                        keys.AddRange(ordered.Take(count).Select(s => new KeyValuePair<int, string>(from.Key, s)));
                        break;
                    }
                    case MessageTypes.GatewayRequestGetEqual:
                        keys.Add(ReadSymbolId(validator));
                        break;
                    case MessageTypes.GatewayRequestGetMatch:
                        keys.Add(ReadSymbolId(validator));
                        validator.ValidateUnsignedBinaryIntegralInt();
                        break;
                    case MessageTypes.GatewayRequestGetMultipleEqual:
                        keys.AddRange(ReadSymbolIdList(validator));
                        break;
                    case MessageTypes.GatewayRequestGetMultipleMatch:
                        keys.AddRange(ReadSymbolIdList(validator));
                        validator.ValidateUnsignedBinaryIntegralInt();
                        break;
                    default:
                    {
                        int table = validator.ValidateUnsignedBinaryIntegralShort();
                        List<SymbolPattern> patterns = new List<SymbolPattern>();
                        int count = type == MessageTypes.GatewayRequestGetMultiplePatternMatch ? 1 : validator.ValidateUnsignedBinaryIntegralShort(Endian.Big);
                        for (; count > 0; count--)
                        {
                            SymbolPattern pattern = new SymbolPattern();
                            pattern.Initialize(validator.ValidateString());
                            patterns.Add(pattern);
                        }
                        validator.ValidateUnsignedBinaryIntegralShort(); // request flags
                        keys.AddRange(symbols(table).Where(s => patterns.Any(p => p.IsMatch(s, 0))).Select(s => new KeyValuePair<int, string>(table, s)));
                        break;
                    }
                }
                Record record = null;
                return keys.Select(k => new KeyValuePair<KeyValuePair<int, string>, Record>(k,
                    server.Data.Tables.ContainsKey(k.Key) && server.Data.Tables[k.Key].TryGetValue(k.Value, out record) ? record : null)).ToList();
            }

            private void Realtime(HeapMessage message, MessageValidator validator)
            {
                List<MessageBuilder> blocks = new List<MessageBuilder>();
                uint cookie = uint.MaxValue;
                try
                {
                    RealtimeRequestParameters parameters = ReadRealtimeRequestParameters(validator);
                    List<KeyValuePair<KeyValuePair<int, string>, Record>> found;
                    lock (server.Data)
                    {
                        found = Find(message.MessageType, validator);
                        IList<RequestBlock> requestBlocks = parameters.RequestBlockList.Count > 0
                            ? parameters.RequestBlockList : new List<RequestBlock> { new RequestBlock { Flags = RequestBlock.FlagAllFields } };
                        foreach (KeyValuePair<KeyValuePair<int, string>, Record> result in found)
                        {
                            foreach (RequestBlock requestBlock in requestBlocks)
                            {
                                MessageBuilder block = new MessageBuilder();
                                GatewayWriter.WriteResponseBlock(block, result.Key.Key, result.Key.Value, requestBlock.RelationshipId, result.Value == null ? null
                                    : result.Value.Where(f => (requestBlock.Flags & RequestBlock.FlagAllFields) != 0 || requestBlock.FieldIdList.Contains(f.Key)));
                                blocks.Add(block);
                            }
                        }
                    }
                    if (parameters.SubscribeParameters.Type != SubscribeParameters.TypeEnum.TypeNone)
                    {
                        cookie = Subscribe(s => s.Symbols.UnionWith(found.Where(f => f.Value != null).Select(f => f.Key.Key + " " + f.Key.Value)));
                    }
                    int maxBlocks = Math.Max(1, (int)parameters.MaxResponseBlocks);
                    for (int first = 0; first == 0 || first < blocks.Count; first += maxBlocks)
                    {
                        List<MessageBuilder> chunk = blocks.Skip(first).Take(maxBlocks).ToList();
                        MessageBuilder body = new MessageBuilder();
                        body.AppendUInt(cookie);
                        body.AppendByte((byte)chunk.Count, Endian.Big);
                        foreach (MessageBuilder block in chunk)
                        {
                            body.AppendBytes(block.Message, 0, block.Length);
                        }
                        Reply(message, body, first + maxBlocks < blocks.Count ? StatusCode.StatusCodePending : StatusCode.StatusCodeSuccess);
                    }
                }
                catch (MiddlewareException exception)
                {
                    Reply(message, null, exception.StatusCode);
                }
            }

            private void ReplyCookie(HeapMessage message, uint cookie)
            {
                MessageBuilder body = new MessageBuilder();
                body.AppendUInt(cookie, Endian.Big);
                Reply(message, body, StatusCode.StatusCodeSuccess);
            }

            private void UnsubscribeSymbols(MessageValidator validator)
            {
                uint cookie = validator.ValidateUnsignedBinaryIntegralInt();
                List<KeyValuePair<int, string>> symbols = ReadSymbolIdList(validator);
                lock (subscriptions)
                {
                    Subscription subscription;
                    if (subscriptions.TryGetValue(cookie, out subscription))
                    {
                        subscription.Symbols.ExceptWith(symbols.Select(s => s.Key + " " + s.Value));
                    }
                }
            }

            /// <summary>
            /// One line of what a client's monitor message reports.
            /// </summary>
            private string Monitor(int type, MessageValidator validator)
            {
                if (type == MessageTypes.GatewayMessageStats)
                {
                    validator.ValidateByteCopy();
                    return "monitor " + UserId + " client stats: field list validators " + validator.ValidateUnsignedBinaryIntegralLong(Endian.EndianLittle);
                }
                validator.ValidateByteCopy();
                validator.ValidateString();
                string host = validator.ValidateString();
                if (type == MiddlewareMessageTypes.MonitorMessageEndpointStats)
                {
                    validator.ValidateBytes(6);
                    return "monitor " + UserId + " end point stats: host " + host + ", messages " + validator.ValidateUnsignedBinaryIntegralInt(Endian.EndianLittle);
                }
                List<string> cpus = new List<string>();
                for (int count = validator.ValidateUnsignedBinaryIntegralByte(Endian.EndianLittle); count > 0; count--)
                {
                    cpus.Add(validator.ValidateUnsignedBinaryIntegralByte(Endian.EndianLittle) + "%");
                }
                return "monitor " + UserId + " system state: host " + host + ", cpu " + string.Join(" ", cpus);
            }
        }
    }
}
