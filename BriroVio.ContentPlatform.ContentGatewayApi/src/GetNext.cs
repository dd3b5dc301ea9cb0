/*
 * Binds the GetNextRequest message type to RealtimeRequestHelper, with requests described by
 * SymbolIdCountRequestParameters and replies by RealtimeResponseParameters. It uses the same
 * parameter bases as GetPrevious and differs from it only in message type. The constructor is
 * internal, and the nested classes add no members.
 */
namespace BriroVio.ContentPlatform.ContentGatewayApi
{
    using BriroVio.Middleware;

    using BriroVio.ContentPlatform.ContentGatewayApi.RequestParameters;

    /// <summary>
    /// GetNext request.
    /// </summary>
    public class GetNext : RealtimeRequestHelper<SymbolIdCountRequestParameters>
    {
        internal GetNext()
            : base((int)MessageTypeEnum.GetNextRequest)
        {
        }

        //----------------------------------------------------------------------------

        public class RequestParameters : SymbolIdCountRequestParameters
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
