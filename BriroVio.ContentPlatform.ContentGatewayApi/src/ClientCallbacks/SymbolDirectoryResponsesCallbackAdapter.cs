/*
 * Empty virtual ISymbolDirectoryResponsesCallback implementation; override OnGetSymbolsResponse to
 * handle symbol directory replies.
 */
using BriroVio.Middleware;
using BriroVio.Middleware.FieldTypes;
using BriroVio.Middleware.System;

namespace BriroVio.ContentPlatform.ContentGatewayApi.ClientCallbacks
{
	public class SymbolDirectoryResponsesCallbackAdapter : ISymbolDirectoryResponsesCallback
	{
		public virtual void OnGetSymbolsResponse(HeapMessage response)
		{
		}
	}
}
