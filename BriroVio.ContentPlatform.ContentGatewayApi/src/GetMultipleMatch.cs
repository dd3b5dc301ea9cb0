/*
 * Binds the GetMultipleMatchRequest message type to the shared RealtimeRequestHelper logic.
 * Requests are described by SymbolIdListMatchRequestParameters and replies by
 * RealtimeResponseParameters. The constructor is internal, so instances come from within this
 * assembly. The nested parameter classes add no members to their bases and give the types names
 * scoped to this request.
 */
namespace BriroVio.ContentPlatform.ContentGatewayApi
{
    using BriroVio.Middleware;

    using BriroVio.ContentPlatform.ContentGatewayApi.RequestParameters;

    /// <summary>
    /// GetMultipleMatch request.
    /// </summary>
    public class GetMultipleMatch : RealtimeRequestHelper<SymbolIdListMatchRequestParameters>
    {
        internal GetMultipleMatch()
            : base((int)MessageTypeEnum.GetMultipleMatchRequest)
        {
        }

        //----------------------------------------------------------------------------

        public class RequestParameters : SymbolIdListMatchRequestParameters
        {
            public RequestParameters()
                : base()
            {
            }
        }

        //----------------------------------------------------------------------------

        public class ResponseParameters : BriroVio.ContentPlatform.ContentGatewayApi.Common.RealtimeResponseParameters
        {
            public ResponseParameters()
                : base()
            {
            }
        }
    }
}
