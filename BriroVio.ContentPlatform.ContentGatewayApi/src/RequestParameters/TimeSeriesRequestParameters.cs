/*
 * Holds the parameters of a time series request and writes them to, or reads them from, a message
 * in one fixed field order: symbol id, flags, maximum field sets, series type, record filter,
 * field filter, period list, delay period and, only for the specified-minute intraday series, an
 * interval byte. Serialize checks its ranges before writing anything, so a rejected request leaves
 * the builder untouched. Deserialize reads the same fields in the same order, so the two methods
 * must change together to stay in step. SymbolId and PeriodList are created on first access.
 */
using System;
using System.Collections.Generic;
using BriroVio.ContentPlatform.ContentGatewayApi.Common;
using BriroVio.ContentPlatform.ContentGatewayApi.TimeSeries;
using BriroVio.Middleware;
using BriroVio.Middleware.BrivaTec;

namespace BriroVio.ContentPlatform.ContentGatewayApi.RequestParameters
{
    public class TimeSeriesRequestParameters
    {
        #region constants

        /// <summary>
        /// Default cap on field sets. It fits the 16-bit wire field, whose upper limit of 0xFFFF
        /// Serialize enforces.
        /// </summary>
        public const int DefaultMaxFieldSets = 1000;

        public const int FlagNone = 0;
        public const int FlagReverse = 0x0001;

        #endregion

        #region public properties

        /// <summary>
        /// Never returns null, because a fresh SymbolId is created on first read. Deserialize
        /// relies on this, since it fills that instance in place.
        /// </summary>
        public SymbolId SymbolId
        {
            get
            {
                if (mSymbolId == null)
                {
                    mSymbolId = new SymbolId();
                }
                return mSymbolId;
            }
            set { mSymbolId = value; }
        }

        public IList<Period> PeriodList
        {
            get
            {
                if (mPeriodList == null)
                {
                    mPeriodList = new List<Period>();
                }
                return mPeriodList;
            }
        }

        #endregion

        #region public data members

        /// <summary>
        /// Written as an unsigned 16-bit value, so only the low 16 bits reach the wire.
        /// </summary>
        public int Flags;
        public int MaxFieldSets;

        public SeriesTypeEnum SeriesType;
        public byte RecordFilterType;
        public FieldFilterTypeEnum FieldFilterType;
        public byte DelayPeriod;

        public byte SpecifiedInterval;

        #endregion

        #region private data members

        private SymbolId mSymbolId;
        private IList<Period> mPeriodList;

        #endregion

        #region ctor/dtor

        public TimeSeriesRequestParameters()
        {
            Flags = FlagNone;
            MaxFieldSets = DefaultMaxFieldSets;
        }

        #endregion

        #region public methods

        public void Serialize(MessageBuilder messageBuilder)
        {
            // MaxFieldSets travels as an unsigned 16-bit value, and the cast below would truncate
            // anything above 65535, so such values are rejected here instead.
            if (MaxFieldSets > 0xFFFF)
            {
                throw new MiddlewareException(StatusCode.InvalidArguments);
            }

            if (SeriesType == SeriesTypeEnum.IntradaySeriesTypeSpecifiedMinute)
            {
                // The interval must divide an hour evenly: 15 passes (60 % 15 == 0) while 7 fails
                // (60 % 7 == 4). Zero is tested first because 60 % 0 would throw
                // DivideByZeroException.
                if (SpecifiedInterval == 0 ||
                     (60 % SpecifiedInterval != 0))
                {
                    throw new MiddlewareException(StatusCode.InvalidArguments);
                }
            }
                
            

            // The last argument picks the symbol id encoding for message versions 2 and below, and
            // Deserialize applies the same test.
            SymbolIdSerializer.Serialize(messageBuilder, SymbolId, (messageBuilder.MessageVersion <= 2));
            messageBuilder.AppendUShort((ushort)Flags, Endian.Default);
            messageBuilder.AppendUShort((ushort)MaxFieldSets, Endian.Default);
            messageBuilder.AppendByte((byte)SeriesType, Endian.Default);
            messageBuilder.AppendByte(RecordFilterType, Endian.Default);
            messageBuilder.AppendByte((byte)FieldFilterType, Endian.Default);
            PeriodListSerializer.Serialize(messageBuilder, PeriodList);
            messageBuilder.AppendByte(DelayPeriod, Endian.Default);

            // The interval byte is present on the wire only for this series type, so any reader
            // must apply the same condition.
            if (SeriesType == SeriesTypeEnum.IntradaySeriesTypeSpecifiedMinute)
            {
                messageBuilder.AppendByte(SpecifiedInterval, Endian.Default);
            }
        }

        public void Deserialize(MessageValidator messageValidator)
        {
            SymbolIdSerializer.Deserialize(messageValidator, SymbolId, (messageValidator.MessageVersion <= 2));
            Flags = messageValidator.ValidateUnsignedBinaryIntegralShort(Endian.Default);
            // Held in a local and stored last, so MaxFieldSets changes only after every read has
            // succeeded.
            var maxFieldSets = messageValidator.ValidateUnsignedBinaryIntegralShort(Endian.Default);
            SeriesType = (SeriesTypeEnum)messageValidator.ValidateUnsignedBinaryIntegralByte(Endian.Default);
            RecordFilterType = messageValidator.ValidateUnsignedBinaryIntegralByte(Endian.Default);
            FieldFilterType = (FieldFilterTypeEnum)messageValidator.ValidateUnsignedBinaryIntegralByte(Endian.Default);
            // Cleared first so the list holds exactly the periods from this message, not earlier
            // ones plus these.
            PeriodList.Clear();
            PeriodListSerializer.Deserialize(messageValidator, PeriodList, true);
            DelayPeriod = messageValidator.ValidateUnsignedBinaryIntegralByte(Endian.Default);

            // For other series types SpecifiedInterval is not read and keeps whatever value it
            // held before.
            if (SeriesType == SeriesTypeEnum.IntradaySeriesTypeSpecifiedMinute)
            {
                SpecifiedInterval = messageValidator.ValidateUnsignedBinaryIntegralByte(Endian.Default);
            }

            MaxFieldSets = maxFieldSets;
        }

        #endregion
    }
}
