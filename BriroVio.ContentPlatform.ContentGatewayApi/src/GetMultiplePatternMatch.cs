/*
 * Binds the GetMultiplePatternMatchRequest message type to RealtimeRequestHelper, with
 * pattern-based request parameters and realtime response parameters. LoadExchangeInfoMap sends one
 * of these through ContentGatewayClient.MultiplePatternMatch using the nested RequestParameters
 * and ResponseParameters. The constructor is internal, and the nested classes add no members to
 * their bases.
 */
namespace BriroVio.ContentPlatform.ContentGatewayApi
{
    using BriroVio.Middleware;

    using BriroVio.ContentPlatform.ContentGatewayApi.RequestParameters;

    /// <summary>
    /// GetMultiplePatternMatch request.
    /// </summary>
    public class GetMultiplePatternMatch : RealtimeRequestHelper<PatternMatchRequestParameters>
    {
        internal GetMultiplePatternMatch()
            : base((int)MessageTypeEnum.GetMultiplePatternMatchRequest)
        {
        }

        //----------------------------------------------------------------------------

        public class RequestParameters : PatternMatchRequestParameters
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
