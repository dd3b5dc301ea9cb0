/*
 * Gives each ITimeSeriesResponsesCallback method an empty virtual body, as first/next pairs for
 * history, intraday and tick responses, so a subclass overrides only the series it requests.
 */
using BriroVio.Middleware;
using BriroVio.Middleware.FieldTypes;
using BriroVio.Middleware.System;

namespace BriroVio.ContentPlatform.ContentGatewayApi.ClientCallbacks
{
	public class TimeSeriesResponsesCallbackAdapter : ITimeSeriesResponsesCallback
	{
		public virtual void OnGetFirstHistoryResponse(HeapMessage response)
		{
		}

		public virtual void OnGetNextHistoryResponse(HeapMessage response)
		{
		}

		public virtual void OnGetFirstIntradayResponse(HeapMessage response)
		{
		}

		public virtual void OnGetNextIntradayResponse(HeapMessage response)
		{
		}

		public virtual void OnGetFirstTicksResponse(HeapMessage response)
		{
		}

		public virtual void OnGetNextTicksResponse(HeapMessage response)
		{
		}
	}
}
