/*
 * Encodes a period selector as a type byte followed by a payload chosen by that type: a date-time,
 * a 16-bit count, a data point address, or nothing. Serialize and Deserialize share the same
 * switch, so each type writes and reads the same payload shape. A type outside the listed cases
 * makes either method throw a MiddlewareException with StatusCodeRequestValueOutOfRange. Only the
 * member matching PeriodType goes on the wire; the others keep their values but are ignored.
 */
using System;
using System.Diagnostics.CodeAnalysis;
using BriroVio.Middleware.BrivaTec;
using BriroVio.Middleware;
using BriroVio.Middleware.FieldTypes;

namespace BriroVio.ContentPlatform.ContentGatewayApi.TimeSeries
{
    public class Period
    {
        public PeriodTypeEnum PeriodType;
        BriroVio.Middleware.FieldTypes.DateTime dateTime;
        int count;
        DataPointAddress dataPointAddress;

        public BriroVio.Middleware.FieldTypes.DateTime DateTime
        {
            get
            {
                return dateTime;
            }
            set
            {
                dateTime = value;
            }
        }

        public int Count
        {
            get
            {
                return count;
            }
            set
            {
                count = value;
            }
        }

        public DataPointAddress DataPointAddress
        {
            get
            {
                return dataPointAddress;
            }
            set
            {
                dataPointAddress = value;
            }
        }

        /// <summary>
        /// Defaults to Now, which has no payload. It pre-creates the date-time and the address so
        /// the payload branches have objects to write to or fill.
        /// </summary>
        public Period()
        {
            PeriodType = PeriodTypeEnum.PeriodTypeNow;
            dateTime = new BriroVio.Middleware.FieldTypes.DateTime();
            dataPointAddress = new DataPointAddress();
        }

        public void Serialize(MessageBuilder messageBuilder)
        {
            // The type byte is appended before the switch, so an out-of-range type throws only
            // after that byte is already in the builder.
            messageBuilder.AppendByte((byte)PeriodType);
            switch (PeriodType)
            {
                case PeriodTypeEnum.PeriodTypeLocalDateTime:
                case PeriodTypeEnum.PeriodTypeUtcDateTime:
                    // The date-time bound depends on the builder's version: MessageVersion 2 or
                    // above passes true, and earlier versions pass false.
                    dateTime.Serialize(messageBuilder, BriroVio.Middleware.FieldTypes.DateTime.GetMaxSerializedLength(messageBuilder.MessageVersion >= 2));
                    break;
                case PeriodTypeEnum.PeriodTypeTradingDayCount:
                case PeriodTypeEnum.PeriodTypeDataPointCount:
                    // Counts go out as unsigned 16-bit values, so a Count of 70000 is written as
                    // 4464.
                    messageBuilder.AppendUShort((ushort)count);
                    break;
                case PeriodTypeEnum.PeriodTypeDataPointAddress:
                    dataPointAddress.Serialize(messageBuilder);
                    break;
                case PeriodTypeEnum.PeriodTypeNow:
                case PeriodTypeEnum.PeriodTypeInfinity:
                    break;
                default:
                    throw new MiddlewareException(StatusCode.StatusCodeRequestValueOutOfRange);
            }
        }

        public void Deserialize(MessageValidator messageValidator)
        {
            // Any byte is cast to the enum. A value with no matching case reaches the default
            // branch and throws, with PeriodType already set to that value.
            PeriodType = (PeriodTypeEnum)messageValidator.ValidateUnsignedBinaryIntegralByte();
            switch (PeriodType)
            {
                case PeriodTypeEnum.PeriodTypeLocalDateTime:
                case PeriodTypeEnum.PeriodTypeUtcDateTime:
                    // Reading always passes true, which matches what Serialize uses only when
                    // MessageVersion is 2 or more.
                    dateTime.Deserialize(messageValidator, BriroVio.Middleware.FieldTypes.DateTime.GetMaxSerializedLength(true));
                    break;
                case PeriodTypeEnum.PeriodTypeTradingDayCount:
                case PeriodTypeEnum.PeriodTypeDataPointCount:
                    count = messageValidator.ValidateUnsignedBinaryIntegralShort();
                    break;
                case PeriodTypeEnum.PeriodTypeDataPointAddress:
                    dataPointAddress.Deserialize(messageValidator);
                    break;
                case PeriodTypeEnum.PeriodTypeNow:
                case PeriodTypeEnum.PeriodTypeInfinity:
                    break;
                default:
                    throw new MiddlewareException(StatusCode.StatusCodeRequestValueOutOfRange);
            }
        }
    }
}
