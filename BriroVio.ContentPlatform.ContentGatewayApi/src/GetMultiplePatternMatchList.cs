/*
 * Binds the GetMultiplePatternMatchListRequest message type to the shared RealtimeRequestHelper
 * logic. Requests are described by PatternMatchListRequestParameters and replies by
 * RealtimeResponseParameters. The constructor is internal, so instances come from within this
 * assembly. The nested parameter classes add no members to their bases and give the types names
 * scoped to this request.
 */
namespace BriroVio.ContentPlatform.ContentGatewayApi
{
    using BriroVio.Middleware;

    using BriroVio.ContentPlatform.ContentGatewayApi.RequestParameters;

    /// <summary>
    /// GetMultiplePatternMatchList request.
    /// </summary>
    public class GetMultiplePatternMatchList : RealtimeRequestHelper<PatternMatchListRequestParameters>
    {
        internal GetMultiplePatternMatchList()
            : base((int)MessageTypeEnum.GetMultiplePatternMatchListRequest)
        {
        }

        //----------------------------------------------------------------------------

        public class RequestParameters : PatternMatchListRequestParameters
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
