/*
 * Gives each ICommunicationCallback method an empty virtual body, so a subclass overrides only the
 * connection events it cares about.
 */
using BriroVio.Middleware;
using BriroVio.Middleware.FieldTypes;
using BriroVio.Middleware.System;

namespace BriroVio.ContentPlatform.ContentGatewayApi.ClientCallbacks
{
	public class  CommunicationCallbackAdapter : ICommunicationCallback
	{
		public virtual void OnConnect()
		{
		}

		public virtual void OnConnectFailed(StatusCode errorCode)
		{
		}

		public virtual void OnDisconnect()
		{
		}

		public virtual void OnBreak()
		{
		}
	}
}
