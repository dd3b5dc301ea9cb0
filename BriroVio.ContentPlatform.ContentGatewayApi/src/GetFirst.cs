/*
 * Binds the realtime request helper to message type 8450 with table-number request parameters. The
 * nested parameter classes add no members; they only name the request and response types under
 * this class.
 */
using BriroVio.Middleware.System;

using BriroVio.ContentPlatform.ContentGatewayApi.RequestParameters;
using BriroVio.ContentPlatform.ContentGatewayApi.Common;
using BriroVio.Middleware.BrivaTec;

namespace BriroVio.ContentPlatform.ContentGatewayApi
{
    public class GetFirst : RealtimeRequestHelper<TableNumberRequestParameters>
    {
        public class RequestParameters : TableNumberRequestParameters
        {
        }

        public class ResponseParameters : RealtimeResponseParameters
        {
        }

        /// <summary>
        /// Internal, so only this assembly creates instances.
        /// </summary>
        internal GetFirst()
            : base(8450)
        {

        }
    }
}
