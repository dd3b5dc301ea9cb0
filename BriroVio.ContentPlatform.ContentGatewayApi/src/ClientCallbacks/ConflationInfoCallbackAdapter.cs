/*
 * Implements IConflationInfoCallback with empty virtual methods; a subclass overrides only the
 * feed or dynamic conflation changes it needs.
 */
using BriroVio.Middleware;
using BriroVio.Middleware.FieldTypes;
using BriroVio.Middleware.System;

namespace BriroVio.ContentPlatform.ContentGatewayApi.ClientCallbacks
{
	public class ConflationInfoCallbackAdapter : IConflationInfoCallback
	{
		public virtual void OnFeedConflationChange(FeedConflationInfo feedConflationInfo)
		{
		}

		public virtual void OnDynamicConflationChange(DynamicConflationInfo dynamicConflationInfo)
		{
		}
	}
}
