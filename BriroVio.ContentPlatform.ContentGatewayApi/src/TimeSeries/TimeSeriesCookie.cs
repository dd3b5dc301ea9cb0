using BriroVio.Middleware.BrivaTec;
using BriroVio.ContentPlatform.ContentGatewayApi.Common;
using BriroVio.ContentPlatform.ContentGatewayApi.RequestParameters;

namespace BriroVio.ContentPlatform.ContentGatewayApi.TimeSeries
{
    /// <summary>
    /// Paging cookie: the original request parameters plus the address of the data point to resume
    /// from. Serialize and Deserialize use the same order.
    /// </summary>
    public class TimeSeriesCookie
    {
        /// <summary>
        /// Gets the CookieRequestParameters.
        /// </summary>
        public TimeSeriesRequestParameters RequestParameters
        {
            get
            {
                return requestParameters;
            }
        }
        private TimeSeriesRequestParameters requestParameters;

        public DataPointAddress DataPointAddress
        {
            get
            {
                return dataPointAddress;
            }
        }
        private DataPointAddress dataPointAddress;

        /// <summary>
        /// Gets the CookieRequestParameters' SymbolId.
        /// </summary>
        public SymbolId SymbolId
        {
            get
            {
                // Passes through to the parameters; requestParameters is set in the constructor
                // and has no setter.
                return requestParameters.SymbolId;
            }
        }

        /// <summary>
        /// Creates a new instance of the TimeSeriesCookie.
        /// </summary>
        public TimeSeriesCookie()
        {
            // Both parts are created at construction, so Serialize can run on an empty cookie.
            requestParameters = new TimeSeriesRequestParameters();
            dataPointAddress = new DataPointAddress();
        }

        /// <summary>
        /// Serializes the TimeSeriesCookie into the MessageBuilder.
        /// </summary>
        /// <param name="messageBuilder">The MessageBuilder.</param>
        public void Serialize(MessageBuilder messageBuilder)
        {
            requestParameters.Serialize(messageBuilder);
            dataPointAddress.Serialize(messageBuilder);    
        }

        /// <summary>
        /// Deserializes the TimeSeriesCookie from the MessageValidator.
        /// </summary>
        /// <param name="messageValidator">The MessageValidator.</param>
        public void Deserialize(MessageValidator messageValidator)
        {
            requestParameters.Deserialize(messageValidator);
            dataPointAddress.Deserialize(messageValidator);
        }
    }
}
