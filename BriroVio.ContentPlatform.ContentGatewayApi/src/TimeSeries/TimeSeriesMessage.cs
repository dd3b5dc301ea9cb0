using System;

namespace BriroVio.ContentPlatform.ContentGatewayApi.TimeSeries
{
    using Middleware = BriroVio.Middleware.BrivaTec;
    /// <summary>
    /// Writes the leading version byte of every time-series request.
    /// </summary>
    public class TimeSeriesMessage
    {
        /// <summary>
        /// Version of the API for TimeSeriesRequest messages.
        /// </summary>
        public const byte CurrentVersion = 0x02;

        /// <summary>
        /// Encode the TimeSeriesRequest message.
        /// </summary>
        /// <param name="messageBuilder"></param>
        /// <param name="version">The version of the TimeSeriesRequest message to use.</param>
        public static void Serialize(Middleware.MessageBuilder messageBuilder, byte version)
        {
            // Only version 2 is accepted; any other value throws instead of being written.
            if (version != CurrentVersion)
            {
                throw new Middleware.MiddlewareException(BriroVio.Middleware.StatusCode.StatusCodeUnsupportedVersion);
            }
            messageBuilder.AppendByte(version);
        }
    }
}
