/*
 * Tick queries: the base helper gets the first-ticks and next-ticks request types. The response
 * parameters create Tick objects through CreateType.
 */
using BriroVio.ContentPlatform.ContentGatewayApi.RequestParameters;
using BriroVio.ContentPlatform.ContentGatewayApi.TimeSeries;
using BriroVio.ContentPlatform.ContentGatewayApi.Consts;

namespace BriroVio.ContentPlatform.ContentGatewayApi
{
    public class GetTicks : TimeSeriesRequestHelper<Tick>
    {
        public class RequestParameters : TimeSeriesRequestParameters
        {
        }

        public class ResponseParameters : TimeSeriesResponseParameters<Tick>
        {
            /// <summary>
            /// Gives TimeSeriesResponseParameters a new, empty Tick each time one is needed.
            /// </summary>
            protected override Tick CreateType()
            {
                return new Tick();
            }
        }

        internal GetTicks()
            : base(MessageTypes.GatewayRequestGetFirstTicks, MessageTypes.GatewayRequestGetNextTicks)
        {
        }
    }
}
