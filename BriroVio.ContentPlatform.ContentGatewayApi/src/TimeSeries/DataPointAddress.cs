/*
 * Represents a position in a time series as a middleware date-time plus a sector number, a
 * sequence number and a flag. Serialize writes them as the date-time, an unsigned int and two
 * unsigned shorts. Deserialize reads them back in that same sequence, so the two methods must
 * change together. The date-time object is created once in the constructor and then filled in
 * place, so the DateTime property returns the same instance across reads.
 */
using System;
using System.Diagnostics.CodeAnalysis;
using BriroVio.Middleware.BrivaTec;
using BriroVio.Middleware.FieldTypes;

namespace BriroVio.ContentPlatform.ContentGatewayApi.TimeSeries
{
    public class DataPointAddress
    {
        private BriroVio.Middleware.FieldTypes.DateTime dateTime;
        public long SectorNumber;
        public int SequenceNumber;
        public int InternalFlag;

        public BriroVio.Middleware.FieldTypes.DateTime DateTime
        {
            get
            {
                return dateTime;
            }
        }

        public DataPointAddress()
        {
            dateTime = new BriroVio.Middleware.FieldTypes.DateTime();
        }

        public void Serialize(MessageBuilder messageBuilder)
        {
            // Both directions pass false to GetMaxSerializedLength, so the date-time bound here
            // does not follow the message version the way Period's does.
            dateTime.Serialize(messageBuilder, BriroVio.Middleware.FieldTypes.DateTime.GetMaxSerializedLength(false));
            // The casts narrow the values, so only values in range round-trip: a SectorNumber of
            // -1 is written as 4294967295, and a SequenceNumber of 65536 is written as 0.
            messageBuilder.AppendUInt((uint)SectorNumber);
            messageBuilder.AppendUShort((ushort)SequenceNumber);
            messageBuilder.AppendUShort((ushort)InternalFlag);
        }

        public void Deserialize(MessageValidator messageValidator)
        {
            dateTime.Deserialize(messageValidator, BriroVio.Middleware.FieldTypes.DateTime.GetMaxSerializedLength(false));
            SectorNumber = messageValidator.ValidateUnsignedBinaryIntegralInt();
            SequenceNumber = messageValidator.ValidateUnsignedBinaryIntegralShort();
            InternalFlag = messageValidator.ValidateUnsignedBinaryIntegralShort();
        }
    }
}
