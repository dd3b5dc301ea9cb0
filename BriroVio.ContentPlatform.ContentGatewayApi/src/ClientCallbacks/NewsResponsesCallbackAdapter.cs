/*
 * Empty virtual INewsResponsesCallback implementation; a subclass overrides the news story
 * response or news update handler as needed.
 */
using BriroVio.Middleware;
using BriroVio.Middleware.FieldTypes;
using BriroVio.Middleware.System;

namespace BriroVio.ContentPlatform.ContentGatewayApi.ClientCallbacks
{
	public class NewsResponsesCallbackAdapter : INewsResponsesCallback
	{
		public virtual void OnGetNewsStoriesResponse(HeapMessage response)
		{
		}

		public virtual void OnNewsUpdate(HeapMessage update)
		{
		}
	}
}
