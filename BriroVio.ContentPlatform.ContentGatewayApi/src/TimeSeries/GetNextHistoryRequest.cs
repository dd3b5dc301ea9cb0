/*
 * Builds the body of a next-history request. It first writes a version byte through
 * TimeSeriesMessage.Serialize, then either a cookie or a full set of request parameters.
 * TimeSeriesMessage.Serialize throws with StatusCodeUnsupportedVersion for any version other than
 * CurrentVersion (0x02), before anything is appended.
 */
using System;
using System.Diagnostics.CodeAnalysis;

using BriroVio.Middleware.BrivaTec;
using BriroVio.Middleware.FieldTypes;
using BriroVio.ContentPlatform.ContentGatewayApi.Common;
using BriroVio.ContentPlatform.ContentGatewayApi.RequestParameters;

namespace BriroVio.ContentPlatform.ContentGatewayApi.TimeSeries
{
    public class GetNextHistoryRequest
    {
        public static void Serialize(MessageBuilder messageBuilder, Byte version, TimeSeriesCookie cookie)
        {
            TimeSeriesMessage.Serialize(messageBuilder, version);
            // The cookie writes its request parameters followed by its data point address, so this
            // form carries a resume position that the parameters-only overload below does not.
            cookie.Serialize(messageBuilder);
        }

        public static void Serialize(MessageBuilder messageBuilder, Byte version, TimeSeriesRequestParameters requestParameters)
        {
            TimeSeriesMessage.Serialize(messageBuilder, version);
            requestParameters.Serialize(messageBuilder);
        }
    }
}
