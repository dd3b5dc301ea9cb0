/*
 * Implements each IRealtimeResponsesCallback method as an empty virtual no-op, covering record
 * updates and every Get* response kind, so a subclass overrides only the responses it uses and the
 * rest are ignored.
 */
using BriroVio.Middleware;
using BriroVio.Middleware.FieldTypes;
using BriroVio.Middleware.System;

namespace BriroVio.ContentPlatform.ContentGatewayApi.ClientCallbacks
{
	public class RealtimeResponsesCallbackAdapter : IRealtimeResponsesCallback
	{
		/// <summary>
		/// Each method receives its HeapMessage untouched; decoding it is left entirely to the
		/// overriding subclass.
		/// </summary>
		public virtual void OnRecordUpdate(HeapMessage update)
		{
		}

		public virtual void OnGetFirstResponse(HeapMessage response)
		{
		}

		public virtual void OnGetLastResponse(HeapMessage response)
		{
		}

		public virtual void OnGetNextResponse(HeapMessage response)
		{
		}

		public virtual void OnGetPreviousResponse(HeapMessage response)
		{
		}

		public virtual void OnGetEqualResponse(HeapMessage response)
		{
		}

		public virtual void OnGetMultipleEqualResponse(HeapMessage response)
		{
		}

		public virtual void OnGetMultiplePatternMatchResponse(HeapMessage response)
		{
		}

		public virtual void OnGetMultiplePatternMatchListResponse(HeapMessage response)
		{
		}

		public virtual void OnGetMatchResponse(HeapMessage response)
		{
		}

		public virtual void OnGetMultipleMatchResponse(HeapMessage response)
		{
		}
	}
}
