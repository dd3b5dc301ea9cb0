/*
 * Binds the time series helper to IntradayBar items. Message type 8462 is used for the opening
 * request and 8463 for each follow-up request. The nested request class adds nothing, and the
 * response class supplies the item factory.
 */
using BriroVio.Middleware.System;

using BriroVio.ContentPlatform.ContentGatewayApi.RequestParameters;
using BriroVio.ContentPlatform.ContentGatewayApi.TimeSeries;
using BriroVio.ContentPlatform.ContentGatewayApi.Common;
using BriroVio.Middleware.BrivaTec;

namespace BriroVio.ContentPlatform.ContentGatewayApi
{
    public class GetIntraday : TimeSeriesRequestHelper<IntradayBar>
    {
        public class RequestParameters : TimeSeriesRequestParameters
        {
        }

        public class ResponseParameters : TimeSeriesResponseParameters<IntradayBar>
        {
            /// <summary>
            /// Decoded items are built through this factory, so every item in the response is a
            /// fresh IntradayBar.
            /// </summary>
            protected override IntradayBar CreateType()
            {
                return new IntradayBar();
            }
        }

        internal GetIntraday()
            : base(8462, 8463)
        {

        }
    }
}
