/*
 * Reads one tick from a packed message and formats it as a delimited line. The tick holds a type,
 * a date and time, price, exchange, size, an update id, and optional condition, buyer, seller and
 * exemption bytes. The first byte packs the tick type, the condition length and an optional-data
 * flag; the second packs a day of month and an out-of-sequence flag. Deserialize rebuilds the full
 * date from that day and the local current date, then reads the remaining fields in a fixed order.
 * Array and Rational properties are created lazily, so ToString also works on a tick that was
 * never read.
 */
using System;
using System.Text;
using System.Diagnostics.CodeAnalysis;
using BriroVio.Middleware.BrivaTec;
using BriroVio.Middleware.FieldTypes;

namespace BriroVio.ContentPlatform.ContentGatewayApi.TimeSeries
{
    public class Tick : FieldsSet
    {
        /// <summary>
        /// TickTypeMask, TickConditionLengthMask and TickOptionalDataBit split the first byte.
        /// TickOutSequenceMask and TickDayMask split the second byte, where the day mask allows
        /// days up to 31.
        /// </summary>
        public const byte TickTypeMask = 0x0f;
        public const byte TickOptionalDataBit = 0x80;
        public const byte TickConditionLengthMask = 0x70;
        public const byte TickOutSequenceMask = 0x80;
        public const byte TickDayMask = 0x1f;

        /// <summary>
        /// Bits of the optional-data byte. Each set bit adds one item, read in this constant order.
        /// The buyer id, seller id and other block are length-prefixed, while the exemption flag is
        /// a single value byte.
        /// </summary>
        public const byte OptionalDataHasBuyerId = 0x01;
        public const byte OptionalDataHasSellerId = 0x02;
        public const byte OptionalDataHasTradeExeptionFlag = 0x04;
        public const byte OptionalDataHasOtherLength = 0x80;

        /// <summary>
        /// Both arrays are four bytes. The buyer and seller reads below check their lengths against
        /// ConditionLength, which has the same value as TraderIdLength.
        /// </summary>
        public const Int16 ConditionLength = 4;
        public const Int16 TraderIdLength = 4;

        ///<summary>
        /// an array of condition bytes.
        ///</summary>
        public byte[] Conditions
        {
            get
            {
                if (conditions == null)
                {
                    // Allocated on first access and filled in place by Deserialize. Bytes past a
                    // shorter condition length keep zeros, or values from an earlier read on a
                    // reused tick.
                    conditions = new byte[ConditionLength];
                }
                return conditions;
            }
        }
        private byte[] conditions;

        ///<summary>
        /// the DateTime for the Tick.
        ///</summary>
        public BriroVio.Middleware.FieldTypes.DateTime DateTime
        {
            get
            {
                if (dateTime == null)
                {
                    dateTime = new BriroVio.Middleware.FieldTypes.DateTime(0, 1, 1, 0, 0, 0);
                }
                return dateTime;
            }
        }
        private BriroVio.Middleware.FieldTypes.DateTime dateTime;

        ///<summary>
        /// the execution price.
        ///</summary>
        public BriroVio.Middleware.FieldTypes.Rational Price
        {
            get
            {
                if (price == null)
                {
                    price = new Rational(0);
                }
                return price;
            }
        }
        private BriroVio.Middleware.FieldTypes.Rational price;

        ///<summary>
        /// the execution size.
        ///</summary>
        public BriroVio.Middleware.FieldTypes.Rational Size
        {
            get
            {
                if (size == null)
                {
                    size = new Rational(0);
                }
                return size;
            }
        }
        private BriroVio.Middleware.FieldTypes.Rational size;

        ///<summary>
        /// the exchange.
        ///</summary>
        public String Exchange
        {
            get
            {
                return exchange;
            }
        }
        private string exchange;

        ///<summary>
        /// the type of this Tick.
        ///</summary>
        public TickTypeEnum TickType
        {
            get
            {
                return tickType;
            }
        }


        /// <summary>
        /// Stays TickTypeNone until Deserialize assigns it, so an unread tick prints type code N.
        /// </summary>
        private TickTypeEnum tickType = TickTypeEnum.TickTypeNone;

        ///<summary>
        /// the update id.
        ///</summary>
        public Int32 UpdateId
        {
            get
            {
                return updateId;
            }
        }
        private Int32 updateId;

        public bool OutSequence
        {
            get
            {
                return outSequence;
            }
        }
        private bool outSequence = false;

        /// <summary>
        /// an array of buyer identifier.
        /// </summary>
        public byte[] BuyerId
        {
            get
            {
                if (buyerId == null)
                {
                    buyerId = new byte[TraderIdLength];
                }
                return buyerId;
            }
        }
        private byte[] buyerId;

        /// <summary>
        /// an array of seller identifier. 
        /// </summary>
        public byte[] SellerId
        {
            get
            {
                if (sellerId == null)
                {
                    sellerId = new byte[TraderIdLength];
                }
                return sellerId;
            }
        }
        private byte[] sellerId;

        /// <summary>
        ///  a trade-through exempt flag.
        /// </summary>
        public byte TradeThroughExemptFlag
        {
            get
            {
                return tradeThroughExemptFlag;
            }
        }
        private byte tradeThroughExemptFlag;

        /// <summary>
        /// Validates the Tick from the validator.
        /// </summary>
        /// <param name="validator">The MessageValidator.</param>
        public override void Deserialize(MessageValidator validator)
        {
            // This looks weird, but this is how the data is packed.
            int fieldBits = validator.ValidateUnsignedBinaryIntegralByte();
            // The low four bits give the type. For example, a first byte of 0xA3 yields type 3, a
            // condition length of 2 (0x20 >> 4), and the optional-data bit set.
            tickType = (TickTypeEnum)(fieldBits & TickTypeMask);
            
            int fieldFlags = validator.ValidateUnsignedBinaryIntegralByte();
            // When the top bit is set, the tick is marked out of sequence and only the low five
            // bits are kept as the day, so 0x8F gives day 15. When it is clear, the whole byte is
            // used as the day.
            if ((fieldFlags & TickOutSequenceMask) != 0)
            {
                outSequence = true;
                fieldFlags &= TickDayMask;
            }
            else
            {
                outSequence = false;
            }

            // in this case we go from the current date to the previous days.
            var today = Date.CreateLocalDate();
            // Only a day of month arrives, and it is resolved against the local date. Tomorrow's
            // day is tested first, then a day greater than today's is placed in the previous
            // month, and otherwise the current month is used. On March 5: day 6 gives March 6, day
            // 20 gives February 20, and day 3 gives March 3. On January 31, day 1 matches tomorrow
            // and gives February 1; day 31 is not greater than 31, so it gives January 31.
            var tomorrow = new Date(today);
            tomorrow.Add(new Days(1));
            if (fieldFlags == tomorrow.Day)
            {
                today.Assign(tomorrow);
            }
            else if (fieldFlags > today.Day)
            {
                if (today.Month > 1)
                {
                    today.Set(today.Year, today.Month - 1, fieldFlags);
                }
                else
                {
                    // In January the previous month is December of the prior year, so on January
                    // 10 a day of 25 gives December 25 of last year.
                    today.Set(today.Year - 1, 12, fieldFlags);
                }
            }
            else
            {
                //  default: today is part of the day in the tick.
                today.Set(today.Year, today.Month, fieldFlags);
            }
            var time = new Time();
            //use Version 2 time type
            time.Deserialize(validator, Time.GetMaxSerializedBodyLength(true));
            // Combines the resolved date with the time just read into the lazily created DateTime.
            DateTime.Set(today, time);

            // The rest is read in wire order: price, exchange string, size, then the unsigned
            // short update id.
            Price.Deserialize(validator, Rational.GetMaxSerializedLength(8));
            exchange = validator.ValidateString();
            Size.Deserialize(validator, Rational.GetMaxSerializedLength(8));
            updateId = validator.ValidateUnsignedBinaryIntegralShort();

            // Condition bytes are copied to the start of Conditions only for lengths 1 through 4.
            // A length of 0 reads nothing and leaves Conditions as it was.
            int conditionLength = (fieldBits & TickConditionLengthMask) >> 4;
            if ((conditionLength > 0) && (conditionLength <= 4))
            {
                validator.ValidateBytesCopy(conditionLength, Conditions, 0);
            }

            if ((fieldBits & TickOptionalDataBit) != 0)
            {
                // A single flags byte. The items it announces follow in the order buyer id, seller
                // id, exemption flag, other block.
                short extraData = (short)validator.ValidateUnsignedBinaryIntegral(1);
                short itemLength;
                if ((extraData & OptionalDataHasBuyerId) != 0)
                {
                    // The buyer id has a one-byte length prefix and is copied only when that
                    // length is between 1 and 4. The seller id below follows the same rule.
                    itemLength = (short)validator.ValidateUnsignedBinaryIntegral(1);
                    if ((itemLength > 0) && (itemLength <= ConditionLength))
                    {
                        validator.ValidateBytesCopy(itemLength, BuyerId, 0);
                    }
                }
                if ((extraData & OptionalDataHasSellerId) != 0)
                {
                    itemLength = (short)validator.ValidateUnsignedBinaryIntegral(1);
                    if ((itemLength > 0) && (itemLength <= ConditionLength))
                    {
                        validator.ValidateBytesCopy(itemLength, SellerId, 0);
                    }
                }
                if ((extraData & OptionalDataHasTradeExeptionFlag) != 0)
                {
                    // Here the byte read is the flag value itself, not a length.
                    itemLength = (short)validator.ValidateUnsignedBinaryIntegral(1);
                    tradeThroughExemptFlag = (byte)itemLength;
                }
                if ((extraData & OptionalDataHasOtherLength) != 0)
                {
                    // The next byte gives a length, and that many bytes are read without being
                    // stored.
                    itemLength = (short)validator.ValidateUnsignedBinaryIntegral(1);
                    validator.ValidateBytes(itemLength);
                }
            }
        }

        public override string ToString()
        {
            return ToString(",");
        }

        /// <summary>
        /// Always prints ten fields: DateTime, Price, Size, a one-letter type code, exchange,
        /// update id, conditions, buyer id, seller id and exemption flag. Empty fields remain as
        /// empty text between delimiters, so column positions stay stable.
        /// </summary>
        public string ToString(string delimiter)
        {
            StringBuilder sb = new StringBuilder();
            sb.Append(DateTime);
            sb.Append(delimiter);
            sb.Append(Price);
            sb.Append(delimiter);
            sb.Append(Size);
            switch (tickType)
            {
                case TickTypeEnum.TickTypeTrade:
                    sb.Append(delimiter);
                    sb.Append('T');
                    break;
                case TickTypeEnum.TickTypeCorrectedTrade:
                    sb.Append(delimiter);
                    sb.Append('C');
                    break;
                case TickTypeEnum.TickTypeFormTTrade:
                    if ((Conditions[0] == 'G') || (Conditions[0] == 'H') ||
                        (Conditions[0] == 'I') || (Conditions[0] == 'M'))
                    {
                        sb.Append(delimiter);
                        sb.Append('I');
                    }
                    else
                    {
                        sb.Append(delimiter);
                        sb.Append('D');
                    }
                    break;
                case TickTypeEnum.TickTypeDeletedTrade:
                    sb.Append(delimiter);
                    sb.Append('L');
                    break;
                case TickTypeEnum.TickTypeFilteredTrade:
                    sb.Append(delimiter);
                    sb.Append('F');
                    break;
                case TickTypeEnum.TickTypeBid:
                    sb.Append(delimiter);
                    sb.Append('B');
                    break;
                case TickTypeEnum.TickTypeAsk:
                    sb.Append(delimiter);
                    sb.Append('A');
                    break;
                case TickTypeEnum.TickTypeTradeInfo:
                    sb.Append(delimiter);
                    sb.Append('I');
                    break;
                case TickTypeEnum.TickTypeNone:
                default:
                    sb.Append(delimiter);
                    sb.Append('N');
                    break;
            }
            sb.Append(delimiter);
            sb.Append(exchange);
            sb.Append(delimiter);
            sb.Append(updateId);
            sb.Append(delimiter);
            // A zero first byte means no conditions. Otherwise all four bytes are decoded as
            // UTF-8, zero padding becomes spaces, and trailing spaces are trimmed.
            if (Conditions[0] != 0)
            {
                sb.Append(Encoding.UTF8.GetString(Conditions, 0, Conditions.Length).Replace('\0', ' ').TrimEnd());
            }
            sb.Append(delimiter);
            // Buyer and seller ids are decoded over all four bytes without trimming, so a shorter
            // id keeps its zero padding characters in the output.
            if (BuyerId[0] != 0)
            {
                sb.Append(Encoding.UTF8.GetString(BuyerId, 0, BuyerId.Length));
            }
            sb.Append(delimiter);
            if (SellerId[0] != 0)
            {
                sb.Append(Encoding.UTF8.GetString(SellerId, 0, SellerId.Length));
            }
            sb.Append(delimiter);
            if (tradeThroughExemptFlag != 0)
            {
                // The flag byte is printed as a single character, not as a number.
                sb.Append((char)tradeThroughExemptFlag);
            }
            return sb.ToString();
        }
    }
}
