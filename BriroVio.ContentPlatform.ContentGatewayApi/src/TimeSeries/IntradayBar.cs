/*
 * Holds one intraday bar read from a message: a date-time, the open, high, low and close prices,
 * total price, value and volume, a tick count and a flag byte. Unlike HistoryBar it has no
 * presence mask, so every field is read on each Deserialize call, in a fixed order. Each DateTime
 * and Rational property creates its object on first get, and Deserialize fills those objects in
 * place. A reused instance is therefore fully overwritten by each read. ToString produces a
 * delimited line of all ten fields.
 */
using System;
using System.Text;
using System.Diagnostics.CodeAnalysis;
using BriroVio.Middleware.BrivaTec;
using BriroVio.Middleware.FieldTypes;

namespace BriroVio.ContentPlatform.ContentGatewayApi.TimeSeries
{
    public class IntradayBar : FieldsSet
    {
        /// <summary>
        /// Gets the DateTime value of this Bar.
        /// </summary>
        public BriroVio.Middleware.FieldTypes.DateTime DateTime
        {
            get
            {
                if (dateTime == null)
                {
                    // Before Deserialize runs, the bar's date-time reads as year 0, January 1,
                    // 00:00:00.
                    dateTime = new BriroVio.Middleware.FieldTypes.DateTime(0, 1, 1, 0, 0, 0);
                }
                return dateTime;
            }
        }
        private BriroVio.Middleware.FieldTypes.DateTime dateTime;

        /// <summary>
        /// Gets the OpenPrice of this Bar.
        /// </summary>
        public BriroVio.Middleware.FieldTypes.Rational OpenPrice
        {
            get
            {
                if (openPrice == null)
                {
                    openPrice = new Rational();
                }
                return openPrice;
            }
        }
        private BriroVio.Middleware.FieldTypes.Rational openPrice;

        /// <summary>
        /// Gets the HighPrice of this Bar.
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
        /// Gets the LowPrice of this Bar.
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
        /// Gets the ClosePrice of this Bar.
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
        /// Gets the TotalPrice of this Bar.
        /// </summary>
        public BriroVio.Middleware.FieldTypes.Rational TotalPrice
        {
            get
            {
                if (totalPrice == null)
                {
                    // The totals here use the parameterless Rational constructor, whereas
                    // HistoryBar starts its totals from Rational(0).
                    totalPrice = new Rational();
                }
                return totalPrice;
            }
        }
        private BriroVio.Middleware.FieldTypes.Rational totalPrice;

        /// <summary>
        /// Gets the TotalValue of this Bar.
        /// </summary>
        public BriroVio.Middleware.FieldTypes.Rational TotalValue
        {
            get
            {
                if (totalValue == null)
                {
                    totalValue = new Rational();
                }
                return totalValue;
            }
        }
        private BriroVio.Middleware.FieldTypes.Rational totalValue;

        /// <summary>
        /// Gets the TotalVolume of this Bar.
        /// </summary>
        public BriroVio.Middleware.FieldTypes.Rational TotalVolume
        {
            get
            {
                if (totalVolume == null)
                {
                    totalVolume = new Rational();
                }
                return totalVolume;
            }
        }
        private BriroVio.Middleware.FieldTypes.Rational totalVolume;

        /// <summary>
        /// Gets the TickCount.
        /// </summary>
        public Int64 TickCount
        {
            get
            {
                return tickCount;
            }
        }
        /// <summary>
        /// Set only by Deserialize; the property has no setter, unlike HistoryBar.OpenInterest.
        /// </summary>
        private Int64 tickCount;

        /// <summary>
        /// Gets the Flag.
        /// </summary>
        public byte Flag
        {
            get
            {
                return flag;
            }
        }
        /// <summary>
        /// Raw byte taken from the end of each bar record and exposed without interpretation.
        /// </summary>
        private byte flag;

        /// <summary>
        /// Validates the IntradayBar from the Validator.
        /// </summary>
        /// <param name="validator">The MessageValidator.</param>
        public override void Deserialize(MessageValidator validator)
        {
            // The read order is fixed: the date-time, eight Rationals, the tick count, then the
            // flag. Reordering or dropping a line shifts every later field. The date-time is
            // bounded by its body length with the false option, and the Rationals share one bound.
            DateTime.Deserialize(validator, BriroVio.Middleware.FieldTypes.DateTime.GetMaxSerializedBodyLength(false));
            OpenPrice.Deserialize(validator, Rational.GetMaxSerializedLength(8));
            HighPrice.Deserialize(validator, Rational.GetMaxSerializedLength(8));
            LowPrice.Deserialize(validator, Rational.GetMaxSerializedLength(8));
            ClosePrice.Deserialize(validator, Rational.GetMaxSerializedLength(8));
            // TotalPrice, TotalValue and TotalVolume are always present in this layout, so no bits
            // are tested before reading them.
            TotalPrice.Deserialize(validator, Rational.GetMaxSerializedLength(8));
            TotalValue.Deserialize(validator, Rational.GetMaxSerializedLength(8));
            TotalVolume.Deserialize(validator, Rational.GetMaxSerializedLength(8));
            // The tick count arrives as an unsigned int and is widened into the 64-bit backing
            // field. The flag is a single unsigned byte.
            tickCount = validator.ValidateUnsignedBinaryIntegralInt();
            flag = validator.ValidateUnsignedBinaryIntegralByte();
        }

        public override string ToString()
        {
            // Comma-delimited form of ToString(string).
            return ToString(",");
        }

        /// <summary>
        /// Prints the date-time, the four prices, then TotalVolume before TotalPrice and
        /// TotalValue, then TickCount and Flag. With "," the line has ten fields and nine commas.
        /// The flag is appended as a byte, so it prints as its decimal number rather than as a
        /// character. Because the getters create missing objects, a bar that was never read still
        /// prints the default date-time and the initial Rationals.
        /// </summary>
        public string ToString(string delimiter)
        {
            StringBuilder sb = new StringBuilder();
            sb.Append(DateTime);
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
            sb.Append(TickCount);
            sb.Append(delimiter);
            sb.Append(Flag);
            return sb.ToString();
        }
    }
}
