/*
 * Declares the interfaces through which a ContentGatewayClient reports connection events, replies,
 * updates, heartbeats and conflation changes to the application. Replies and updates arrive as a
 * raw HeapMessage, which the handler decodes itself (the example's OnRecordUpdate calls
 * DeserializeRecordUpdate).
 */
using BriroVio.Middleware;
using BriroVio.Middleware.System;

namespace BriroVio.ContentPlatform.ContentGatewayApi.ClientCallbacks
{
	/// <summary>
	/// Callbacks of ContentGatewayClient; each has an adapter with empty virtual methods.
	/// </summary>
	public interface ICommunicationCallback
	{
		void OnConnect();
		/// <summary>
		/// Receives the status of the connect attempt that failed.
		/// </summary>
		void OnConnectFailed(StatusCode errorCode);
		void OnDisconnect();
		void OnBreak();
	}

	public interface INewsResponsesCallback
	{
		void OnGetNewsStoriesResponse(HeapMessage response);
		void OnNewsUpdate(HeapMessage update);
	}

	public interface IRealtimeResponsesCallback
	{
		/// <summary>
		/// Carries updates for subscriptions opened by earlier requests, such as a GetMultipleEqual
		/// with TypeFull.
		/// </summary>
		void OnRecordUpdate(HeapMessage update);
		void OnGetFirstResponse(HeapMessage response);
		void OnGetLastResponse(HeapMessage response);
		void OnGetNextResponse(HeapMessage response);
		void OnGetPreviousResponse(HeapMessage response);
		void OnGetEqualResponse(HeapMessage response);
		void OnGetMultipleEqualResponse(HeapMessage response);
		void OnGetMultiplePatternMatchResponse(HeapMessage response);
		void OnGetMultiplePatternMatchListResponse(HeapMessage response);
		void OnGetMatchResponse(HeapMessage response);
		void OnGetMultipleMatchResponse(HeapMessage response);
	}

	public interface ISymbolDirectoryResponsesCallback
	{
		/// <summary>
		/// Reply to GetSymbols.PostRequest; GetSymbols.Deserialize turns it into response
		/// parameters.
		/// </summary>
		void OnGetSymbolsResponse(HeapMessage response);
	}

	public interface ITimeSeriesResponsesCallback
	{
		/// <summary>
		/// Each kind of series (history, intraday, ticks) has a first and a next reply; GetTicks
		/// uses the two tick types.
		/// </summary>
		void OnGetFirstHistoryResponse(HeapMessage response);
		void OnGetNextHistoryResponse(HeapMessage response);
		void OnGetFirstIntradayResponse(HeapMessage response);
		void OnGetNextIntradayResponse(HeapMessage response);
		void OnGetFirstTicksResponse(HeapMessage response);
		void OnGetNextTicksResponse(HeapMessage response);
	}

	public interface IHeartbeatCallback
	{
		void OnHeartbeat(BriroVio.Middleware.FieldTypes.DateTime dateTime);
	}

	public interface IConflationInfoCallback
	{
		void OnFeedConflationChange(FeedConflationInfo feedConflationInfo);
		void OnDynamicConflationChange(DynamicConflationInfo dynamicConflationInfo);
	}
}
