/*
 * Empty virtual IHeartbeatCallback implementation; override OnHeartbeat to act on heartbeats.
 */
using BriroVio.Middleware;
using BriroVio.Middleware.FieldTypes;
using BriroVio.Middleware.System;

namespace BriroVio.ContentPlatform.ContentGatewayApi.ClientCallbacks
{
	public class HeartbeatCallbackAdapter : IHeartbeatCallback
	{
		public virtual void OnHeartbeat(DateTime dateTime)
		{
		}
	}
}
