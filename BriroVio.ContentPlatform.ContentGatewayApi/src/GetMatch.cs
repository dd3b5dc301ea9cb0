/*
 * Binds the realtime request helper to message type 8469 with symbol-id match request parameters.
 * The nested parameter classes add no members; they only name the request and response types under
 * this class.
 */
using BriroVio.Middleware.System;

using BriroVio.ContentPlatform.ContentGatewayApi.RequestParameters;
using BriroVio.ContentPlatform.ContentGatewayApi.Common;
using BriroVio.Middleware.BrivaTec;

namespace BriroVio.ContentPlatform.ContentGatewayApi
{
    public class GetMatch : RealtimeRequestHelper<SymbolIdMatchRequestParameters>
    {
        public class RequestParameters : SymbolIdMatchRequestParameters
        {
        }

        public class ResponseParameters : RealtimeResponseParameters
        {
        }

        /// <summary>
        /// Internal, so only this assembly creates instances.
        /// </summary>
        internal GetMatch()
            : base(8469)
        {

        }

    }
}
