using BriroVio.Middleware.Misc;

namespace BriroVio.ContentPlatform.ContentGatewayApi.TimeSeries
{
    /// <summary>
    /// Constants used to specify periodicity of time series data
    /// </summary>
    public enum SeriesTypeEnum
    {
        /// <summary>
        /// Ticks, or trade data, in ascending order by time
        /// </summary>
        [EnumDescription("Ticks")]
        TickSeriesType = 0,

        /// <summary>
        /// Intraday bars in 1 minute increments
        /// </summary>
        [EnumDescription("1 Minute bars")]
        IntradaySeriesType_1_Minute = 20,

        /// <summary>
        /// Intraday bars in 5 minute increments
        /// </summary>
        [EnumDescription("5 Minute bars")]
        IntradaySeriesType_5_Minute = 21,

        /// <summary>
        /// Intraday bars in increments as specified in other parameters
        /// </summary>
        [EnumDescription("Minute bars as specified")]
        IntradaySeriesTypeSpecifiedMinute = 22,

        /// <summary>
        /// Day bars
        /// </summary>
        [EnumDescription("Daily bars")]
        HistorySeriesTypeDaily = 40,

        /// <summary>
        /// Week bars
        /// </summary>
        [EnumDescription("Weekly bars")]
        HistorySeriesTypeWeekly = 41,

        /// <summary>
        /// Month bars
        /// </summary>
        [EnumDescription("Monthly bars")]
        HistorySeriesTypeMonthly = 42,
    }

    /// <summary>
    /// Constants used to specify the type of trades, bids or asks in a tick series
    /// </summary>
    public enum TickTypeEnum
    {
        /// <summary>
        /// unknown
        /// </summary>
        [EnumDescription("None")]
        TickTypeNone = 0,
        /// <summary>
        /// A trade is a trade
        /// </summary>
        [EnumDescription("Trade")]
        TickTypeTrade = 1,
        /// <summary>
        /// A trade that was corrected
        /// </summary>
        [EnumDescription("Corrected Trade")]
        TickTypeCorrectedTrade = 2,
        /// <summary>
        /// A trade that was deleted
        /// </summary>
        [EnumDescription("Deleted Trade")]
        TickTypeDeletedTrade = 3,
        /// <summary>
        /// Form T Trade (a trade or set of trades that took place outside normal trading hours)
        /// </summary>
        [EnumDescription("Form T Trade")]
        TickTypeFormTTrade = 4,
        /// <summary>
        /// A trade that was filtered from the data
        /// </summary>
        [EnumDescription("Filtered Trade")]
        TickTypeFilteredTrade = 5,
        /// <summary>
        /// bid
        /// </summary>
        [EnumDescription("Bid")]
        TickTypeBid = 6,
        /// <summary>
        /// ask
        /// </summary>
        [EnumDescription("Ask")]
        TickTypeAsk = 7,
        /// <summary>
        /// not used
        /// </summary>
        [EnumDescription("not used")]
        TickTypeReserved1 = 8,
        /// <summary>
        /// not used
        /// </summary>
        [EnumDescription("not used")]
        TickTypeReserved2 = 9,
        /// <summary>
        /// A trade with detailed information about which bid or ask price it was filled at
        /// </summary>
        [EnumDescription("Detailed trade info")]
        TickTypeTradeInfo = 10,
    }

    /// <summary>
    /// How a period of a time-series request is given: a date and time, a count, a data point
    /// address, now, or no limit.
    /// </summary>
    public enum PeriodTypeEnum : byte
    {
        PeriodTypeLocalDateTime,
        PeriodTypeUtcDateTime,
        PeriodTypeTradingDayCount,
        PeriodTypeDataPointCount,
        PeriodTypeDataPointAddress,
        PeriodTypeNow,
        PeriodTypeInfinity
    }

    public enum FieldFilterTypeEnum : byte
    {
    }
}
