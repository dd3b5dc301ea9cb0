/*
 * Binds the time series helper to HistoryBar items. Message type 8460 is used for the opening
 * request and 8461 for each follow-up request. The nested request class adds nothing, and the
 * response class supplies the item factory.
 */
using BriroVio.Middleware.System;

using BriroVio.ContentPlatform.ContentGatewayApi.RequestParameters;
using BriroVio.ContentPlatform.ContentGatewayApi.TimeSeries;
using BriroVio.ContentPlatform.ContentGatewayApi.Common;
using BriroVio.Middleware.BrivaTec;

namespace BriroVio.ContentPlatform.ContentGatewayApi
{
    public class GetHistory : TimeSeriesRequestHelper<HistoryBar>
    {
        public class RequestParameters : TimeSeriesRequestParameters
        {
        }

        public class ResponseParameters : TimeSeriesResponseParameters<HistoryBar>
        {
            /// <summary>
            /// Decoded items are built through this factory, so every item in the response is a
            /// fresh HistoryBar.
            /// </summary>
            protected override HistoryBar CreateType()
            {
                return new HistoryBar();
            }
        }

        internal GetHistory()
            : base(8460, 8461)
        {

        }

    }
}
