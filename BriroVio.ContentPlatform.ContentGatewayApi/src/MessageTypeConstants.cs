/*
 * Gives each reply, and each message the client exchanges with the router, monitor and gateway, a
 * class that holds its message type as a constant, so a handler compares an incoming type with
 * names such as GetSymbolsResponse.MessageType. Reply types reuse the gateway's request values
 * from Consts.MessageTypes, so a request and its reply share one number. The other constants come
 * from the middleware's type tables or are plain numbers.
 */
using BriroVio.Middleware.BrivaTec;
using BriroVio.Middleware.System;

namespace BriroVio.ContentPlatform.ContentGatewayApi
{
	// Message types of the replies that ContentGatewayClient receives: a reply carries the type
	// of its request.
	public class GetFirstResponse { public const int MessageType = Consts.MessageTypes.GatewayRequestGetFirst; }
	/// <summary>
	/// These are the same values that MessageTypeEnum and GetSymbols use when sending the requests.
	/// </summary>
	public class GetLastResponse { public const int MessageType = Consts.MessageTypes.GatewayRequestGetLast; }
	public class GetNextResponse { public const int MessageType = Consts.MessageTypes.GatewayRequestGetNext; }
	public class GetPreviousResponse { public const int MessageType = Consts.MessageTypes.GatewayRequestGetPrevious; }
	public class GetEqualResponse { public const int MessageType = Consts.MessageTypes.GatewayRequestGetEqual; }
	/// <summary>
	/// The Multiple* replies answer the batch requests; the example's GetMultipleEqual reply is
	/// matched against this value.
	/// </summary>
	public class GetMultipleEqualResponse { public const int MessageType = Consts.MessageTypes.GatewayRequestGetMultipleEqual; }
	public class GetMultiplePatternMatchResponse { public const int MessageType = Consts.MessageTypes.GatewayRequestGetMultiplePatternMatch; }
	public class GetMultiplePatternMatchListResponse { public const int MessageType = Consts.MessageTypes.GatewayRequestGetMultiplePatternMatchList; }
	public class GetMatchResponse { public const int MessageType = Consts.MessageTypes.GatewayRequestGetMatch; }
	public class GetMultipleMatchResponse { public const int MessageType = Consts.MessageTypes.GatewayRequestGetMultipleMatch; }
	/// <summary>
	/// The history, intraday and ticks series each have a first/next pair; GetTicks passes its two
	/// request types to TimeSeriesRequestHelper.
	/// </summary>
	public class GetFirstHistoryResponse { public const int MessageType = Consts.MessageTypes.GatewayRequestGetFirstHistory; }
	public class GetNextHistoryResponse { public const int MessageType = Consts.MessageTypes.GatewayRequestGetNextHistory; }
	public class GetFirstIntradayResponse { public const int MessageType = Consts.MessageTypes.GatewayRequestGetFirstIntraday; }
	public class GetNextIntradayResponse { public const int MessageType = Consts.MessageTypes.GatewayRequestGetNextIntraday; }
	public class GetFirstTicksResponse { public const int MessageType = Consts.MessageTypes.GatewayRequestGetFirstTicks; }
	public class GetNextTicksResponse { public const int MessageType = Consts.MessageTypes.GatewayRequestGetNextTicks; }
	/// <summary>
	/// GetSymbols.Deserialize rejects any valid reply whose type differs from this value.
	/// </summary>
	public class GetSymbolsResponse { public const int MessageType = Consts.MessageTypes.GatewayRequestGetSymbols; }
	public class GetNewsStoriesResponse { public const int MessageType = Consts.MessageTypes.GatewayRequestGetNewsStories; }
	/// <summary>
	/// Replies to conflation parameter updates, one per subscription and one for the whole client.
	/// </summary>
	public class UpdateSubscriptionConflationParametersResponse { public const int MessageType = Consts.MessageTypes.GatewayRequestUpdateSubscriptionConflationParameters; }
	public class UpdateClientConflationParametersResponse { public const int MessageType = Consts.MessageTypes.GatewayRequestUpdateClientConflationParameters; }
	/// <summary>
	/// The class name says ContentGatewayInfo but the value is the GetServerInfo request type.
	/// </summary>
	public class GetContentGatewayInfoResponse { public const int MessageType = Consts.MessageTypes.GatewayRequestGetServerInfo; }
	// No request of the client is answered with it; its type is kept apart from the others.
	public class SubscribeNewsHeadlinesResponse { public const int MessageType = 8482; }

	// Messages between the client and the router service or the monitor service.
	public class LogoffRequest { public const int MessageType = 1043; }
	/// <summary>
	/// 1042 and 1043 are literal numbers, not taken from a middleware table. A new type must not
	/// reuse them.
	/// </summary>
	public class DisableEndPointRequest { public const int MessageType = 1042; }
	/// <summary>
	/// Taken from the middleware's shared table of message types.
	/// </summary>
	public class SystemRequestTokenMessage { public const int MessageType = MiddlewareMessageTypes.SystemRequestToken; }
	/// <summary>
	/// EndPointData is (MessageClassMonitor &lt;&lt; 8) + 1. For a class value c this is c * 256 +
	/// 1, so the low byte is always 1.
	/// </summary>
	public class SystemMonitorMessage { public const int MessageType = (int)EndPointDefinedMessages.EndPointData; }
	/// <summary>
	/// Same value as ProtocolMessages.SystemStateMessage, the state message that the monitor
	/// service publishes.
	/// </summary>
	public class SystemStateEntryMessage { public const int MessageType = (int)ProtocolMessages.SystemStateMessage; }

	// Unsubscribes are messages, not requests: they take the gateway's message types.
	public class UnsubscribeAllRequest { public const int MessageType = Consts.MessageTypes.GatewayMessageUnsubscribeAll; }
	/// <summary>
	/// Both unsubscribe types take GatewayMessage values, not the GatewayRequest values used by the
	/// reply classes above.
	/// </summary>
	public class UnsubscribeCookieListRequest { public const int MessageType = Consts.MessageTypes.GatewayMessageUnsubscribeCookieList; }
}
