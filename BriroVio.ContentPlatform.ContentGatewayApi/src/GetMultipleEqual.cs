/*
 * Binds the GetMultipleEqualRequest message type to the shared RealtimeRequestHelper logic.
 * Requests are described by SymbolIdListRequestParameters and replies by
 * RealtimeResponseParameters. The constructor is internal, so instances come from within this
 * assembly. The nested classes add no members to their bases and give the parameter types names
 * scoped to this request.
 */
namespace BriroVio.ContentPlatform.ContentGatewayApi
{
    using BriroVio.Middleware;

    using BriroVio.ContentPlatform.ContentGatewayApi.RequestParameters;

    /// <summary>
    /// GetMultipleEqual request.
    /// </summary>
    public class GetMultipleEqual : RealtimeRequestHelper<SymbolIdListRequestParameters>
    {
        internal GetMultipleEqual()
            : base((int)MessageTypeEnum.GetMultipleEqualRequest)
        {
        }

        //----------------------------------------------------------------------------

        public class RequestParameters : SymbolIdListRequestParameters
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
