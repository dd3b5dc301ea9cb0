/*
 * Holds one history bar read from a message: a date, the open, high, low and close prices,
 * optional totals, and open interest. A leading mask byte says which optional fields follow; the
 * date and the four prices are always present. Each Date and Rational property creates its object
 * on first get, and Deserialize fills those same objects in place. On a reused instance, an
 * optional Rational whose bit is clear keeps the value from the earlier read. ToString joins all
 * fields with a delimiter and always prints every field.
 */
using System;
using System.Text;
using System.Diagnostics.CodeAnalysis;
using BriroVio.Middleware.BrivaTec;
using BriroVio.Middleware.FieldTypes;

namespace BriroVio.ContentPlatform.ContentGatewayApi.TimeSeries
{
    public class HistoryBar : FieldsSet
    {
        /// <summary>
        /// Bits tested against the mask byte in Deserialize. Only TotalPrice, TotalValue,
        /// TotalVolume and OpenInterest are checked there, and a set bit means that field's bytes
        /// follow, in this constant order.
        /// </summary>
        public const Int32 HistoryBarTotalPrice = 0x00000004;
        public const Int32 HistoryBarTotalValue = 0x00000008;
        public const Int32 HistoryBarTotalVolume = 0x00000010;
        public const Int32 HistoryBarOpenInterest = 0x00000020;
        public const Int32 HistoryBarTickCount = 0x00000040;

        /// <summary>
        /// Gets the Date.
        /// </summary>
        public BriroVio.Middleware.FieldTypes.Date Date
        {
            get
            {
                // The date is created on first access, so Date is never null. Before Deserialize
                // runs it reads as year 0, month 1, day 1.
                if (date == null)
                {
                    date = new Date(0, 1, 1);
                }
                return date;
            }
        }
        private BriroVio.Middleware.FieldTypes.Date date;

        /// <summary>
        /// Gets the OpenPrice.
        /// </summary>
        public BriroVio.Middleware.FieldTypes.Rational OpenPrice
        {
            get
            {
                if (openPrice == null)
                {
                    // The four prices start from Rational's parameterless constructor, while the
                    // totals below start from Rational(0).
                    openPrice = new Rational();
                }
                return openPrice;
            }
        }
        private BriroVio.Middleware.FieldTypes.Rational openPrice;

        /// <summary>
        /// Gets the HighPrice.
        /// </summary>
        public BriroVio.Middleware.FieldTypes.Rational HighPrice
        {
            get
            {
                if (highPrice == null)
                {
                    highPrice = new Rational();
                }
                return highPrice;
            }
        }
        private BriroVio.Middleware.FieldTypes.Rational highPrice;

        /// <summary>
        /// Gets the LowPrice.
        /// </summary>
        public BriroVio.Middleware.FieldTypes.Rational LowPrice
        {
            get
            {
                if (lowPrice == null)
                {
                    lowPrice = new Rational();
                }
                return lowPrice;
            }
        }
        private BriroVio.Middleware.FieldTypes.Rational lowPrice;

        /// <summary>
        /// Gets the ClosePrice.
        /// </summary>
        public BriroVio.Middleware.FieldTypes.Rational ClosePrice
        {
            get
            {
                if (closePrice == null)
                {
                    closePrice = new Rational();
                }
                return closePrice;
            }
        }
        private BriroVio.Middleware.FieldTypes.Rational closePrice;

        /// <summary>
        /// Gets the TotalPrice.
        /// </summary>
        public BriroVio.Middleware.FieldTypes.Rational TotalPrice
        {
            get
            {
                if (totalPrice == null)
                {
                    // If the mask in Deserialize omits this field, the value stays as it was:
                    // Rational(0) on a new bar, or the earlier read's value on a reused one.
                    totalPrice = new Rational(0);
                }
                return totalPrice;
            }
        }
        private BriroVio.Middleware.FieldTypes.Rational totalPrice;

        /// <summary>
        /// Gets the TotalValue.
        /// </summary>
        public BriroVio.Middleware.FieldTypes.Rational TotalValue
        {
            get
            {
                if (totalValue == null)
                {
                    totalValue = new Rational(0);
                }
                return totalValue;
            }
        }
        private BriroVio.Middleware.FieldTypes.Rational totalValue;

        /// <summary>
        /// Gets the TotalVolume.
        /// </summary>
        public BriroVio.Middleware.FieldTypes.Rational TotalVolume
        {
            get
            {
                if (totalVolume == null)
                {
                    totalVolume = new Rational(0);
                }
                return totalVolume;
            }
        }
        private BriroVio.Middleware.FieldTypes.Rational totalVolume;

        /// <summary>
        /// Gets or sets the OpenInterest.
        /// </summary>
        public Int64 OpenInterest
        {
            get
            {
                return openInterest;
            }
            set
            {
                openInterest = value;
            }
        }
        private Int64 openInterest;


        /// <summary>
        /// Validates the validator for a HistoryBar.
        /// </summary>
        /// <param name="validator">The MessageValidator.</param>
        public override void Deserialize(MessageValidator validator)
        {
            // Only one byte of mask is read. For example, 0x14 means TotalPrice (0x04) and
            // TotalVolume (0x10) follow, while TotalValue (0x08) and OpenInterest (0x20) are
            // absent.
            int fieldMask = validator.ValidateUnsignedBinaryIntegralByte();
            // The date and the four prices are read unconditionally and in this order, before any
            // optional field. All the Rationals share the same length bound.
            Date.Deserialize(validator, Date.GetMaxSerializedBodyLength());
            OpenPrice.Deserialize(validator, Rational.GetMaxSerializedLength(8));
            HighPrice.Deserialize(validator, Rational.GetMaxSerializedLength(8));
            LowPrice.Deserialize(validator, Rational.GetMaxSerializedLength(8));
            ClosePrice.Deserialize(validator, Rational.GetMaxSerializedLength(8));
            if ((fieldMask & HistoryBarTotalPrice) > 0)
            {
                TotalPrice.Deserialize(validator, Rational.GetMaxSerializedLength(8));
            }
            if ((fieldMask & HistoryBarTotalValue) > 0)
            {
                TotalValue.Deserialize(validator, Rational.GetMaxSerializedLength(8));
            }
            if ((fieldMask & HistoryBarTotalVolume) > 0)
            {
                TotalVolume.Deserialize(validator, Rational.GetMaxSerializedLength(8));
            }
            if ((fieldMask & HistoryBarOpenInterest) > 0)
            {
                // The unsigned int read here is stored in the 64-bit property.
                OpenInterest = validator.ValidateUnsignedBinaryIntegralInt();
            }
            else
            {
                // Unlike the optional Rational totals, open interest is reset to zero when its bit
                // is clear, so it never carries a value over from an earlier read.
                OpenInterest = 0;
            }
        }

        /// <summary>
        /// Comma-delimited form of ToString(string).
        /// </summary>
        public override string ToString()
        {
            return ToString(",");
        }

        /// <summary>
        /// Prints the date, the four prices, then TotalVolume before TotalPrice and TotalValue, and
        /// last OpenInterest, so the column order differs from the read order. With "," the result
        /// has nine fields and eight commas. Fields absent from the last read still print as zero
        /// or as earlier values, because the getters create any missing object.
        /// </summary>
        public string ToString(string delimiter)
        {
            StringBuilder sb = new StringBuilder();
            sb.Append(Date);
            sb.Append(delimiter);
            sb.Append(OpenPrice);
            sb.Append(delimiter);
            sb.Append(HighPrice);
            sb.Append(delimiter);
            sb.Append(LowPrice);
            sb.Append(delimiter);
            sb.Append(ClosePrice);
            sb.Append(delimiter);
            sb.Append(TotalVolume);
            sb.Append(delimiter);
            sb.Append(TotalPrice);
            sb.Append(delimiter);
            sb.Append(TotalValue);
            sb.Append(delimiter);
            sb.Append(OpenInterest);
            return sb.ToString();
        }
    }
}
