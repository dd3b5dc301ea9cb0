/*
 * Binds the realtime request helper to message type 8454 with symbol-id request parameters. The
 * nested parameter classes add no members; they only name the request and response types under
 * this class.
 */
using BriroVio.Middleware.System;

using BriroVio.ContentPlatform.ContentGatewayApi.RequestParameters;
using BriroVio.ContentPlatform.ContentGatewayApi.Common;
using BriroVio.Middleware.BrivaTec;

namespace BriroVio.ContentPlatform.ContentGatewayApi
{
    public class GetEqual : RealtimeRequestHelper<SymbolIdRequestParameters>
    {
        public class RequestParameters : SymbolIdRequestParameters
        {
        }

        public class ResponseParameters : RealtimeResponseParameters
        {
        }

        /// <summary>
        /// Internal, so only this assembly creates instances.
        /// </summary>
        internal GetEqual()
            : base(8454)
        {

        }
    }
}
