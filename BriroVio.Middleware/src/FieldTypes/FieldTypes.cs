namespace BriroVio.Middleware.FieldTypes
{
    /// <summary>
    /// FieldTypeTime Class
    /// </summary>
    public class Time : BaseFieldType, global::System.IComparable<Time>, global::System.IComparable, global::System.IEquatable<Time>
    {
        /// <summary>
        /// Field type associated with Time class objects.
        /// </summary>
        public const FieldTypeEnum FieldType = FieldTypeEnum.FieldTypeTime;

        #region Constants for implementation

        private const int HourOffset = 0;
        private const int HourLength = 5;
        private const int MinuteOffset = 5;
        private const int MinuteLength = 6;
        private const int SecondOffset = 11;
        private const int SecondLength = 6;
        private const int MillisecondOffset = 17;
        private const int MillisecondLength = 10;
        private const int MaxOffset = 27;
        private const int MaxHour = 31;
        private const int MaxMinute = 63;
        private const int MaxSecond = 63;
        private const int MaxMillisecond = 1023;

        /* Maximum serialized body length without milliseconds. */
        private const int MaxSerializedBodyLength = 3;

        /* Maximum serialized body length with milliseconds. */
        private const int MaxSerializedBodyLengthWithMilliseconds = 4;

        #endregion

        #region Instance variables

        private short hour;
        private short minute;
        private short second;
        private short millisecond;

        #endregion

        /// <summary>
        /// Time class constructor.
        /// </summary>
        public Time()
            : base()
        {
        }

        /// <summary>
        /// Returns the FieldType enumeration associated with this field.
        /// </summary>
        public override FieldTypeEnum Type
        {
            get
            {
                return (Time.FieldType);
            }
        }
        
        #region IFieldType interface implementation

        /// <summary>
        /// Time class constructor.
        /// </summary>
        /// <param name="fieldType">Time instance to initialize with.</param>
        public Time(IFieldType fieldType)
            : this()
        {
            Assign(fieldType);
        }

        /// <summary>
        /// Time class constructor.
        /// </summary>
        /// <param name="julianTime">Number of seconds into the day.</param>
        /// <param name="millisecond">Number of milliseconds into the specified second. Zero if none.</param>
        public Time(long julianTime, long millisecond)
            : this()
        {
            /* Valid julianTime values are [0, 86399]. */
            Set(julianTime, millisecond);
        }

        /// <summary>
        /// Time class constructor.
        /// </summary>
        /// <param name="c">Instance of the CLI DateTime class to initialize with.</param>
        public Time(global::System.DateTime c)
            : this()
        {
            Set(c);
        }
        
        private void Set(global::System.DateTime c)
        {
            Set(c.Hour,c.Minute,c.Second,c.Millisecond);
        }

        /// <summary>
        /// Pseudo copy constructor.
        /// </summary>
        /// <param name="hour">Hour value [0, 23].</param>
        /// <param name="minute">Minute value [0, 59].</param>
        /// <param name="second">Second value [0, 59].</param>
        public Time(int hour, int minute, int second)
            : this()
        {
            Set(hour, minute, second, 0);
        }

        /// <summary>
        /// Pseudo copy constructor.
        /// </summary>
        /// <param name="hour">Hour value [0, 23].</param>
        /// <param name="minute">Minute value [0, 59].</param>
        /// <param name="second">Second value [0, 59].</param>
        /// <param name="millisecond">Millisecond value [0, 999].</param>
        public Time(int hour, int minute, int second, int millisecond)
            : this()
        {
            Set(hour, minute, second, millisecond);
        }

        /// <summary>
        /// Time Set mutator.
        /// </summary>
        /// <param name="julianTime">Number of seconds into the day.</param>
        /// <param name="millisecond">Number of milliseconds into the specified second. Zero if none.</param>
        public void Set(long julianTime, long millisecond)
        {
            long hh = 0;
            long mm = 0;
            long ss = 0;

            ConvertJulianToGregorianTime(julianTime, ref hh, ref mm, ref ss);
            
            // A negative julianTime gives a negative hour and is rejected here, and 86400 or more
            // gives an hour of 24 or more. Example: 86399 splits into 23, 59 and 59.
            if ((hh < 0) || (hh >= 24) ||
                (mm < 0) || (mm >= 60) ||
                (ss < 0) || (ss >= 60) ||
                (millisecond >= 1000))
            {
                throw new BriroVio.Middleware.BrivaTec.MiddlewareException(StatusCode.StatusCodeInvalidParameter);
            }

            this.hour = (short) hh;
            this.minute = (short) mm;
            this.second = (short) ss;
            this.millisecond = (short) millisecond;
            isInitialized = true;
        }

        /// <summary>
        /// Time Set mutator.
        /// </summary>
        /// <param name="hour">Hour value [0, 23].</param>
        /// <param name="minute">Minute value [0, 59].</param>
        /// <param name="second">Second value [0, 59].</param>
        /// <param name="millisecond">Millisecond value [0, 999].</param>
        public void Set(int hour, int minute, int second, int millisecond)
        {
            /* Valid values are [0, 23, 59, 59]. */
            if ((hour >= 24) ||
                (minute >= 60) ||
                (second >= 60) ||
                (millisecond >= 1000))
            {
                throw new BriroVio.Middleware.BrivaTec.MiddlewareException(StatusCode.StatusCodeInvalidParameter);
            }

            this.hour = (short) hour;
            this.minute = (short) minute;
            this.second = (short) second;
            this.millisecond = (short) millisecond;
            isInitialized = true;
        }

        /// <summary>
        /// Hour accessor.
        /// </summary>
        public short Hour
        {
            get
            {
                return (hour);
            }
        }

        /// <summary>
        /// Minute accessor.
        /// </summary>
        public short Minute
        {
            get
            {
                return (minute);
            }
        }

        /// <summary>
        /// Second accessor.
        /// </summary>
        public short Second
        {
            get
            {
                return (second);
            }
        }

        /// <summary>
        /// Millisecond accessor.
        /// </summary>
        public short Millisecond
        {
            get
            {
                return (millisecond);
            }
        }
        
        /// <summary>
        /// Time Get accessor.
        /// </summary>
        /// <returns>Number of seconds into the day.</returns>
        public long Get()
        {
            if (!Initialized)
            {
                throw new BriroVio.Middleware.BrivaTec.MiddlewareException(StatusCode.StatusCodeNotInitialized);
            }
            
            // Milliseconds are not part of the returned seconds count.
            return (ConvertGregorianToJulianTime(hour, minute, second));
        }

        /// <summary>
        /// Returns hash code.
        /// </summary>
        public override int GetHashCode()
        {
            // The hash is seeded with MillisecondOffset, which is 17. It mixes the same four
            // fields that CompareTo uses, so equal initialized Times hash alike.
            int hash = MillisecondOffset;

            hash = 37 * hash + hour;
            hash = 37 * hash + minute;
            hash = 37 * hash + second;
            hash = 37 * hash + millisecond;

            return (hash);
        }

        /// <summary>
        /// Equality comparer.
        /// </summary>
        /// <param name="o">Right hand side object.</param>
        public override bool Equals(object o)
        {
            if (o == null)
            {
                return (false);
            }

            if (o.GetType() != GetType())
            {
                return (false);
            }

            return (CompareTo((Time) o) == 0);
        }

        /// <summary>
        /// Equals implementation for typical equality comparison.
        /// </summary>
        /// <param name="other">Right hand side object.</param>
        public bool Equals(Time other)
        {
            if (Time.ReferenceEquals(other, null))
            {
                return false;
            }

            return (CompareTo(other) == 0);
        }

        /// <summary>
        /// Equality comparison operator.
        /// </summary>
        /// <param name="lhs">Left hand side object.</param>
        /// <param name="rhs">Right hand side object.</param>
        /// <returns>true if equal, false otherwise.</returns>
        public static bool operator ==(Time lhs, Time rhs)
        {
            // Two null references are equal, and a null left side is unequal to any non-null right
            // side. Otherwise the comparison goes to Equals, which handles a null right side.
            if (Time.ReferenceEquals(lhs, null) && Time.ReferenceEquals(rhs, null))
                return true;

            if (Time.ReferenceEquals(lhs, null))
                return false;

            return lhs.Equals(rhs);
        }

        /// <summary>
        /// Inequality comparison operator.
        /// </summary>
        /// <param name="lhs">Left hand side object.</param>
        /// <param name="rhs">Right hand side object.</param>
        /// <returns>true if not equal, false otherwise.</returns>
        public static bool operator !=(Time lhs, Time rhs)
        {
            return (!(lhs == rhs));
        }
        
        /// <summary>
        /// IComparable interface implementation.
        /// </summary>
        /// <param name="other">Other object to compare to.</param>
        /// <returns>Result of comparison.</returns>
        public int CompareTo(Time rhs)
        {
            // An uninitialized Time sorts before any initialized one, and two uninitialized Times
            // compare equal. Otherwise the order is hour, minute, second, then millisecond.
            int ret = 0;

            if (!Initialized)
            {
                ret = (rhs.Initialized ? -1 : 0);
            }
            else if (!rhs.Initialized)
            {
                ret = 1;
            }
            else if (this.hour > rhs.hour)
            {
                ret = 1;
            }
            else if (this.hour < rhs.hour)
            {
                ret = -1;
            }
            else if (this.minute > rhs.minute)
            {
                ret = 1;
            }
            else if (this.minute < rhs.minute)
            {
                ret = -1;
            }
            else if (this.second > rhs.second)
            {
                ret = 1;
            }
            else if (this.second < rhs.second)
            {
                ret = -1;
            }
            else
            {
                ret = (this.millisecond == rhs.millisecond ? 0 : (this.millisecond > rhs.millisecond ? 1 : -1));
            }

            return (ret);
        }

        /// <summary>
        /// IComparable interface implementation.
        /// </summary>
        /// <param name="obj">Other object to compare to.</param>
        /// <returns>Result of comparison.</returns>
        public int CompareTo(object obj)
        {
            return CompareTo((Time) obj);
        }

        /// <summary>
        /// Validates the length modifier and length by reference from the provided message and sets the input parameters
        /// appropriately.
        /// </summary>
        /// <param name="messageValidator">Message to validate.</param>
        /// <param name="serializedBodyOffset">Offset of the beginning of the serialized body. Updated by reference.</param>
        /// <param name="serializedBodyLength">Length of the serialized body. Updated by reference.</param>
        public static void ValidateSerializedLengthAndBody(BriroVio.Middleware.BrivaTec.MessageValidator messageValidator, ref int serializedBodyOffset, ref int serializedBodyLength)
        {
            // The starting offset is recorded first, so the body length is the number of bytes the
            // validator advanced.
            int offset = messageValidator.Offset;
            /* Validate in two sections to isolate ref args. */
            serializedBodyOffset = offset;
            // With an undefined limit, both the 3-byte and the 4-byte forms are accepted.
            ValidateSerializedLengthAndBody(messageValidator, MaxSerializedBodyLengthUndefined);
            serializedBodyLength = messageValidator.Offset - offset;
        }

        /// <summary>
        /// String serialization routine. Milliseconds are included only when they are not zero.
        /// </summary>
        /// <returns>A string representation of this object.</returns>
        public override string ToString()
        {
            if (!Initialized)
            {
                return ("[NotInitialized]");
            }

            if (sbHelper == null)
            {
                sbHelper = new global::System.Text.StringBuilder();
            }
            sbHelper.Length = 0;

            // MillisecondLength is 10, so any value below 10 gets a leading zero to keep two
            // digits, e.g. 9 becomes "09".
            if (hour < MillisecondLength)     sbHelper.Append("0");
            sbHelper.Append(hour);
            sbHelper.Append(":");
            if (minute < MillisecondLength) sbHelper.Append("0");
            sbHelper.Append(minute);
            sbHelper.Append(":");
            if (second < MillisecondLength) sbHelper.Append("0");
            sbHelper.Append(second);
            // Milliseconds appear only when nonzero, so 12:00:00.000 prints as "12:00:00". This
            // matches the optional part accepted by FromString.
            if(millisecond != 0)
            {
                sbHelper.Append(".");
                // Milliseconds are padded to three digits: 5 becomes "005" and 50 becomes "050".
                if(millisecond < MillisecondLength)    sbHelper.Append("00");
                else if (millisecond < 100)         sbHelper.Append("0");
                sbHelper.Append(millisecond);
            }
            return (sbHelper.ToString());
        }

        /// <summary>
        /// String serialization routine using the shouldDisplayMilliseconds parameter to
        /// determine whether milliseconds should be included in the return value.
        /// </summary>
        /// <param name="shouldDisplayMilliseconds">Indicates whether milliseconds should be included.</param>
        /// <returns>A string representation of this object.</returns>
        public string ToString(bool shouldDisplayMilliseconds)
        {
            if (!Initialized)
            {
                return ("[NotInitialized]");
            }

            if (sbHelper == null)
            {
                sbHelper = new global::System.Text.StringBuilder();
            }
            sbHelper.Length = 0;

            if (hour < MillisecondLength) 
                sbHelper.Append("0");
            sbHelper.Append(hour);
            sbHelper.Append(":");

            if (minute < MillisecondLength) 
                sbHelper.Append("0");
            sbHelper.Append(minute);
            sbHelper.Append(":");

            if (second < MillisecondLength) 
                sbHelper.Append("0");
            sbHelper.Append(second);

            // Unlike ToString(), this prints ".000" when milliseconds are requested and happen to
            // be zero.
            if(shouldDisplayMilliseconds)
            {
                sbHelper.Append(".");
                if(millisecond < MillisecondLength)    sbHelper.Append("00");
                else if (millisecond < 100)            sbHelper.Append("0");
                sbHelper.Append(millisecond);
            }

            return (sbHelper.ToString());
        }

        /// <summary>
        /// Deserializes the object based on the string representation of this Time object.
        /// </summary>
        /// <param name="messageValidator">Message to validate.</param>
        public override void FromString(BriroVio.Middleware.BrivaTec.MessageValidator messageValidator)
        {
            short hour = 0;
            short minute = 0; 
            short second = 0;
            short millisecond = 0;
            
            // Hours, minutes and seconds are read as two ASCII digits each, with one separator
            // byte consumed between them.
            hour = (short)messageValidator.ValidateUnsignedAsciiIntegralShort(2, 0, 23);
            messageValidator.ValidateBytes(1);
            minute = (short)messageValidator.ValidateUnsignedAsciiIntegralShort(2, 0, 59);
            messageValidator.ValidateBytes(1);
            second = (short)messageValidator.ValidateUnsignedAsciiIntegralShort(2, 0, 59);
            
            // An optional separator followed by exactly three digits of milliseconds. Any bytes
            // left after that are rejected as an invalid length.
            if (!messageValidator.IsEndOfMessage())
            {
                messageValidator.ValidateBytes(1);
                millisecond = (short)messageValidator.ValidateUnsignedAsciiIntegralShort(3, 0, 999);
            }
            if (!messageValidator.IsEndOfMessage())
            {
                throw new BriroVio.Middleware.BrivaTec.MiddlewareException(StatusCode.StatusCodeInvalidLength);
            }
            
            Set(hour, minute, second, millisecond);
        }

        /// <summary>
        /// Returns a string describing the expected FromString format.
        /// </summary>
        public override string GetFromStringFormat()
        {
            return "hh:mm:ss[.mmm]";
        }

        /// <summary>
        /// Deserializes the object based on the serialized length and body. This method validates the buffer using the
        /// ValidateSerializedLengthAndBody method before reading.
        /// </summary>
        /// <param name="messageValidator">Message to validate.</param>
        /// <param name="maxSerializedBodyLength">Maximum size of the serialized length and body object.</param>
        public override void DeserializeLengthAndBody(BriroVio.Middleware.BrivaTec.MessageValidator messageValidator, long maxSerializedBodyLength)
        {
            Deserialize(messageValidator, maxSerializedBodyLength);
        }

        /// <summary>
        /// Deserializes the object based on the serialized length and body. This method validates the buffer using the
        /// ValidateSerializedLengthAndBody method before reading.
        /// </summary>
        /// <param name="messageValidator">Message to validate.</param>
        public override void DeserializeLengthAndBody(BriroVio.Middleware.BrivaTec.MessageValidator messageValidator)
        {
            DeserializeLengthAndBody(messageValidator, MaxSerializedBodyLengthUndefined);
        }

        /// <summary>
        /// Validates that the remaining serialized data and length encode an object
        /// of this type.
        /// </summary>
        /// <param name="messageValidator">Message to validate.</param>
        /// <param name="maxSerializedBodyLength">Maximum size of the serialized length and body object.</param>
        internal static void ValidateSerializedLengthAndBody(BriroVio.Middleware.BrivaTec.MessageValidator messageValidator, long maxSerializedBodyLength)
        {
            if (messageValidator.IsEndOfMessage())
            {
                throw new BriroVio.Middleware.BrivaTec.MiddlewareException(StatusCode.StatusCodeInvalidParameter);
            }

            /* Get high order bit to determine length. */
            byte highOrderBit = (byte) (messageValidator.Message[messageValidator.Offset] & 0x80);
            // A set high bit in the first byte means the 4-byte form with milliseconds. That form
            // is refused when the caller limits the body to 3 bytes.
            if(highOrderBit != 0)
            {
                /* Validate 4 byte length. */
                if ((MaxSerializedBodyLengthWithMilliseconds != maxSerializedBodyLength) && (MaxSerializedBodyLengthUndefined != maxSerializedBodyLength))
                {
                    throw new BriroVio.Middleware.BrivaTec.MiddlewareException(StatusCode.StatusCodeInvalidParameter);
                }
                
                messageValidator.ValidateBytes(MaxSerializedBodyLengthWithMilliseconds);
            }
            else
            {
                /* Validate 3 byte length. */
                if ((MaxSerializedBodyLengthWithMilliseconds != maxSerializedBodyLength) && (MaxSerializedBodyLength != maxSerializedBodyLength) && (MaxSerializedBodyLengthUndefined != maxSerializedBodyLength))
                {
                    throw new BriroVio.Middleware.BrivaTec.MiddlewareException(StatusCode.StatusCodeInvalidParameter);
                }

                messageValidator.ValidateBytes(MaxSerializedBodyLength);
            }
        }

        /// <summary>
        /// Deserializes the object based on the serialized length and body. This method performs no valdiation, and only
        /// reads the buffer.
        /// </summary>
        /// <param name="messageValidator">Message to validate.</param>
        /// <param name="maxSerializedBodyLength">Maximum size of the serialized body.</param>
        public override void Deserialize(BriroVio.Middleware.BrivaTec.MessageValidator messageValidator, long maxSerializedBodyLength)
        {
            int hour, minute, second;

            if (messageValidator.IsEndOfMessage())
            {
                throw new BriroVio.Middleware.BrivaTec.MiddlewareException(StatusCode.StatusCodeInvalidParameter);
            }

            /* Determine the length from the first byte. */
            byte highOrderBit = (byte) (messageValidator.Message[messageValidator.Offset] & 0x80);
            // This mirrors ValidateSerializedLengthAndBody: the high bit of the first byte alone
            // selects between 4 and 3 bytes.
            if(highOrderBit != 0)
            {
                /* Validate the 4 byte length. */
                if ((MaxSerializedBodyLengthWithMilliseconds != maxSerializedBodyLength) && (MaxSerializedBodyLengthUndefined != maxSerializedBodyLength))
                {
                    throw new BriroVio.Middleware.BrivaTec.MiddlewareException(StatusCode.StatusCodeInvalidParameter);
                }

                /* Deserialize the high order bit separately. Doing so means the int must be shifted and masked
                 * for each of the following fields. */
                int bitfield = (int) messageValidator.ValidateUnsignedBinaryIntegralInt(BrivaTec.Endian.EndianBig);

                // The 4-byte form packs hour into bits 0-4, minute into bits 5-10, second into
                // bits 11-16 and milliseconds into bits 17-26. Bit 31 only marks the length and is
                // dropped by the masks. Fields can hold up to 31, 63, 63 and 1023, so Set below
                // rejects out-of-range hours, minutes, seconds and milliseconds.
                hour = (bitfield & MaxHour);
                minute = ((bitfield >> 5) & MaxMinute);
                second = ((bitfield >> 11) & MaxSecond);
                int millisecond = ((bitfield >> 17) & MaxMillisecond);
                    
                Set(hour, minute, second, millisecond);

                return;
            }

            /* Validate the 3 byte length. */
            if ((MaxSerializedBodyLengthWithMilliseconds != maxSerializedBodyLength) && (MaxSerializedBodyLength != maxSerializedBodyLength) && (MaxSerializedBodyLengthUndefined != maxSerializedBodyLength))
            {
               throw new BriroVio.Middleware.BrivaTec.MiddlewareException(StatusCode.StatusCodeInvalidParameter);
            }

            /* Deserialize hours, minutes, and seconds only. Milliseconds are zero. */
            hour = messageValidator.ValidateUnsignedBinaryIntegralByte(BrivaTec.Endian.EndianLittle);
            minute = messageValidator.ValidateUnsignedBinaryIntegralByte(BrivaTec.Endian.EndianLittle);
            second = messageValidator.ValidateUnsignedBinaryIntegralByte(BrivaTec.Endian.EndianLittle);

            Set(hour, minute, second, 0);
        }

        /// <summary>
        /// Serializes the object into the given MessageBuilder beginning with the length modifier and
        /// length.
        /// </summary>
        /// <param name="messageBuilder">Message to deserialize from.</param>
        /// <param name="maxSerializedBodyLength">Maximum size of the serialized body.</param>
        public void SerializeLengthAndBody(BriroVio.Middleware.BrivaTec.MessageBuilder messageBuilder, long maxSerializedBodyLength)
        {
            Serialize(messageBuilder, maxSerializedBodyLength);
        }

        /// <summary>
        /// Serializes the object into the given MessageBuilder beginning with the length modifier and
        /// length.
        /// </summary>
        /// <param name="messageBuilder">Message to deserialize from.</param>
        public override void SerializeLengthAndBody(BriroVio.Middleware.BrivaTec.MessageBuilder messageBuilder)
        {
            SerializeLengthAndBody(messageBuilder, MaxSerializedBodyLengthUndefined);
        }

        /// <summary>
        /// Serializes the object into the given MessageBuilder.
        /// </summary>
        /// <param name="messageBuilder">Message to serialize to.</param>
        /// <param name="maxSerializedBodyLength">Maximum size of the serialized body.</param>
        public override void Serialize(BriroVio.Middleware.BrivaTec.MessageBuilder messageBuilder, long maxSerializedBodyLength)
        {
            if (!Initialized)
            {
                throw new BriroVio.Middleware.BrivaTec.MiddlewareException(StatusCode.StatusCodeNotInitialized);
            }

            // Milliseconds force the 4-byte form only when the caller's limit allows 4 bytes or
            // leaves the length undefined.
            if (millisecond != 0)
            {
                if ((MaxSerializedBodyLengthWithMilliseconds == maxSerializedBodyLength) || (MaxSerializedBodyLengthUndefined == maxSerializedBodyLength))
                {
                    /* Serialize 4 bytes highest endian such that the high order bit is 1 for length. */
                    messageBuilder.AppendUInt(((uint)hour | (uint)minute << MinuteOffset |
                        (uint)second << SecondOffset | (uint)millisecond << MillisecondOffset) | 0x80000000u, 
                        BrivaTec.Endian.EndianBig);
                    return;
                }
            }
            // A nonzero millisecond with a limit of exactly 3 bytes falls through to here and
            // loses its milliseconds. A limit that is neither 3, 4 nor undefined throws below.
            if((MaxSerializedBodyLength == maxSerializedBodyLength) || 
                (millisecond == 0 && 
                ((MaxSerializedBodyLengthWithMilliseconds == maxSerializedBodyLength) ||(MaxSerializedBodyLengthUndefined == maxSerializedBodyLength))))
            {
                /* Serialize 3 bytes lowest endian such that the high order bit is 0 for length. */
                messageBuilder.AppendByte((byte)hour, BrivaTec.Endian.EndianLittle);
                messageBuilder.AppendByte((byte)minute, BrivaTec.Endian.EndianLittle);
                messageBuilder.AppendByte((byte)second, BrivaTec.Endian.EndianLittle);
                return;
            }
            throw new BriroVio.Middleware.BrivaTec.MiddlewareException(StatusCode.StatusCodeInvalidParameter);
        }


        /// <summary>
        /// Deep copy operation.
        /// </summary>
        /// <param name="fieldType">Time instance to assign from.</param>
        public override void Assign(IFieldType fieldType)
        {
            /* Check for self assignment. */
            if (Time.ReferenceEquals(fieldType, this))
            {
                return;
            }

            // A subclass instance is rejected as well, because the exact runtime types must match.
            if (GetType() != fieldType.GetType())
            {
                throw new BriroVio.Middleware.BrivaTec.MiddlewareException(StatusCode.StatusCodeMismatch);
            }
            
            Time v = (Time) fieldType;

            // Copying goes through Set, so the copied fields are checked against the valid ranges
            // again. An uninitialized source resets this instance instead of copying stale fields.
            if (v.isInitialized)
            {
                Set(v.hour, v.minute, v.second, v.millisecond);
            }
            else
            {
                Reset();
            }
        }

        /// <summary>
        /// Returns the total number of bytes required to serialize this object.
        /// </summary>
        /// <returns>Total serialized length of this object.</returns>
        public override long GetSerializedLength()
        {
            return (GetSerializedBodyLength());
        }

        #endregion


        #region Public Implementation

        private long GetSerializedBodyLength()
        {
            // An uninitialized Time reports length 0, although Serialize throws for it.
            return (Initialized ? GetMaxSerializedBodyLength(0 != millisecond) : 0);
        }

        /// <summary>
        /// Returns the number of bytes serialized.
        /// </summary>
        /// <param name="serializedBody">Serialized body so must start at length byte.</param>
        /// <param name="offset">Offset into the serializedBody.</param>
        public static int GetSerializedBodyLength(byte[] serializedBody, int offset)
        {
            // Only the flag bit of the first byte is read here. The byte at offset must exist, and
            // it must be the start of a serialized Time.
            return (GetMaxSerializedBodyLength(0 != (serializedBody[offset] & 0x80)));
        }

        /// <summary>
        /// Returns the maximum serialized body length given the specified milliseconds parameter.
        /// </summary>
        /// <param name="shouldSerializeMilliseconds">Indicates whether milliseconds are to be serialized.</param>
        public static int GetMaxSerializedBodyLength(bool shouldSerializeMilliseconds)
        {
            if (shouldSerializeMilliseconds)
            {
                return MaxSerializedBodyLengthWithMilliseconds;
            }
            return MaxSerializedBodyLength;
        }

        /// <summary>
        /// Returns the maximum serialized object body length given the specified
        /// shouldSerializeMilliseconds parameter.  This method has been deprecated and 
        /// should be replaced with GetMaxSerializedBodyLength.
        /// </summary>
        /// <param name="shouldSerializeMilliseconds">Indicates whether milliseconds are to be serialized.</param>
        public static int GetMaxSerializedLength(bool shouldSerializeMilliseconds)
        {
            return (GetMaxSerializedBodyLength(shouldSerializeMilliseconds));
        }

        /// <summary>
        /// Helper method to convert time in hours, minutes, and seconds
        /// to the equivalent Julian time.  E.g. 02:00:05 is 7205 seconds.
        /// </summary>
        /// <param name="hour">Hour [0, 23].</param>
        /// <param name="minute">Minute [0, 59].</param>
        /// <param name="second">Second [0, 59].</param>
        /// <returns>Number of seconds into the day.</returns>
        public static long ConvertGregorianToJulianTime(short hour, short minute, short second)
        {
            // Example: 02:00:05 gives (2 * 60 + 0) * 60 + 5 = 7205.
            return ((((hour * 60) + minute) * 60) + second);
        }

        /// <summary>
        /// Helper method to convert Julian time to hours,
        /// minutes, and seconds.  E.g. 7205 seconds is 02:00:05.
        /// </summary>
        /// <param name="julianTime">Number of seconds into the day.</param>
        /// <param name="hour">Output hour [0, 23].</param>
        /// <param name="minute">Output minute [0, 59].</param>
        /// <param name="second">Output second [0, 59].</param>
        public void ConvertJulianToGregorianTime(long julianTime, ref long hour, ref long minute, ref long second)
        {
            // Example: 7205 gives 7205 / 3600 = 2 hours, 7205 % 3600 / 60 = 0 minutes and 7205 %
            // 60 = 5 seconds.
            hour = julianTime / 3600;
            /* Ignore hours. */
            minute = julianTime % 3600 / 60;
            second = julianTime % 60;
        }

        /// <summary>
        /// Returns the total number of milliseconds indicating the time and millisecond.
        /// </summary>
        /// <returns>The total number of milliseconds indicating the time and millisecond.</returns>
        public int GetTotalMilliseconds()
        {
            if (!Initialized)
            {
                throw new BriroVio.Middleware.BrivaTec.MiddlewareException(StatusCode.StatusCodeNotInitialized);
            }

            // The largest result is 86399 * 1000 + 999 = 86399999, which fits in an int.
            return ((int)ConvertGregorianToJulianTime(hour, minute, second) * 1000 + millisecond);
        }
        
        /// <summary>
        /// Returns a system DateTime object based on this record.
        /// </summary>
        /// <returns>The CLI DateTime representation of this record.</returns>
        public global::System.DateTime GetSystemDateTime()
        {
            if (!Initialized)
            {
                throw new BriroVio.Middleware.BrivaTec.MiddlewareException(StatusCode.StatusCodeNotInitialized);
            }

            // The result keeps today's local date and moves only the time of day. The TimeSpan
            // parts are differences from now and may be negative.
            global::System.DateTime dt = global::System.DateTime.Now;
            
            dt = dt.Add(new global::System.TimeSpan(0, Hour - dt.Hour, Minute - dt.Minute,
                                Second - dt.Second, Millisecond - dt.Millisecond));
                                
            return dt;
        }

        #endregion
    }

    /// <summary>
    /// FieldTypeTrend Class
    /// </summary>
    public class TRational : BaseFieldType, global::System.IComparable<TRational>, global::System.IComparable, 
        global::System.IEquatable<TRational>
    {
        /// <summary>
        /// Field type associated with TRational class objects.
        /// </summary>
        public const FieldTypeEnum FieldType = FieldTypeEnum.FieldTypeTRational;
        
        #region Instance variables

        private Rational value;
        private Trend trendOnDay;
        private Trend trendOnPrevious;
        private Tick tick;

        #endregion

        /// <summary>
        /// Accessor method to extract the Rational value of the TRational object.
        /// </summary>
        public Rational Value
        {
            get
            {
                return (value);
            }
        }

        /// <summary>
        /// Accessor method to extract the day trend of the TRational object.
        /// </summary>
        public Trend TrendOnDay
        {
            get
            {
                return (trendOnDay);
            }
        }

        /// <summary>
        /// Accessor method to extract the previous trend of the TRational object.
        /// </summary>
        public Trend TrendOnPrevious
        {
            get
            {
                return (trendOnPrevious);
            }
        }

        /// <summary>
        /// Accessor method to extract the tick of the TRational object.
        /// </summary>
        public Tick Tick
        {
            get
            {
                return (tick);
            }
        }

        /// <summary>
        /// Trend class constructor.
        /// </summary>
        public TRational()
            : base()
        {
        }
        
        /// <summary>
        /// Returns the FieldType enumeration associated with this field.
        /// </summary>
        public override FieldTypeEnum Type
        {
            get
            {
                return (TRational.FieldType);
            }
        }

        #region IFieldType interface implementation

        /// <summary>
        /// Deep copy constructor.
        /// </summary>
        /// <param name="fieldType">IFieldType instance to assign from.</param>
        public TRational(IFieldType fieldType)
            : this()
        {
            Assign(fieldType);
        }

        /// <summary>
        /// Trend class constructor.
        /// </summary>
        /// <param name="rational">Rational object to initialize with.</param>
        public TRational(Rational rational)
            : this()
        {
            Set(rational);
        }
        
        /// <summary>
        /// Returns hash code.
        /// </summary>
        public override int GetHashCode()
        {
            int hash = 17;

            hash = 37 * hash + value.GetHashCode();
            hash = 37 * hash + (int)trendOnDay;
            hash = 37 * hash + (int)trendOnPrevious;
            hash = 37 * hash + (int)tick;

            return (hash);
        }

        /// <summary>
        /// Equality comparer.
        /// </summary>
        /// <param name="o">Right hand side object.</param>
        public override bool Equals(object o)
        {
            if (o == null)
            {
                return (false);
            }

            if (o.GetType() != GetType())
            {
                return (false);
            }

            return (CompareTo((TRational) o) == 0);
        }

        /// <summary>
        /// Equals implementation for typical equality comparison.
        /// </summary>
        /// <param name="other">Right hand side object.</param>
        public bool Equals(TRational other)
        {
            if (TRational.ReferenceEquals(other, null))
            {
                return false;
            }

            return (CompareTo(other) == 0);
        }

        /// <summary>
        /// Equality comparison operator.
        /// </summary>
        /// <param name="lhs">Left hand side object.</param>
        /// <param name="rhs">Right hand side object.</param>
        /// <returns>true if equal, false otherwise.</returns>
        public static bool operator ==(TRational lhs, TRational rhs)
        {
            if (TRational.ReferenceEquals(lhs, null) && TRational.ReferenceEquals(rhs, null))
                return true;

            if (TRational.ReferenceEquals(lhs, null))
                return false;

            return lhs.Equals(rhs);
        }

        /// <summary>
        /// Inequality comparison operator.
        /// </summary>
        /// <param name="lhs">Left hand side object.</param>
        /// <param name="rhs">Right hand side object.</param>
        /// <returns>true if not equal, false otherwise.</returns>
        public static bool operator !=(TRational lhs, TRational rhs)
        {
            return (!(lhs == rhs));
        }

        /// <summary>
        /// IComparable interface implementation.
        /// </summary>
        /// <param name="other">Other object to compare to.</param>
        /// <returns>Result of comparison.</returns>
        public int CompareTo(TRational rhs)
        {
            // The value decides the order first. Tick, then day trend, then previous trend break
            // ties only when both sides are initialized.
            int position = value.CompareTo(rhs.value);

            if (position == 0 && Initialized && rhs.Initialized)
            {
                if (tick != rhs.tick)
                {
                    position = tick.CompareTo(rhs.tick);
                }
                else if (trendOnDay != rhs.trendOnDay)
                {
                    position = trendOnDay.CompareTo(rhs.trendOnDay);
                }
                else if (trendOnPrevious != rhs.trendOnPrevious)
                {
                    position = trendOnPrevious.CompareTo(rhs.trendOnPrevious);
                }
            }

            return (position);
        }

        /// <summary>
        /// IComparable interface implementation.
        /// </summary>
        /// <param name="obj">Other object to compare to.</param>
        /// <returns>Result of comparison.</returns>
        public int CompareTo(object obj)
        {
            return CompareTo((TRational) obj);
        }

        #endregion
    
        /// <summary>
        /// Helper method to validate the tick given.
        /// </summary>
        /// <param name="tick">Tick to validate</param>
        /// <returns>True if valid, false otherwise.</returns>
        private static bool IsValidTick(Tick tick)
        {
            // TickUndefined is valid, as Set(int) and Set(Rational) store it directly.
            return (tick < Tick.NumberOfTicks);
        }

        /// <summary>
        /// Helper method to validate the trend.
        /// </summary>
        /// <param name="trend">>Trend to validate</param>
        /// <returns>True if valid, false otherwise.</returns>
        private bool IsValidTrend(Trend trend)
        {
            return (trend < Trend.NumberOfTrends);
        }

        /// <summary>
        /// TRational Set mutator.
        /// </summary>
        /// <param name="value">Value.</param>
        public void Set(int value)
        {
            // The existing Rational instance is reused when present. Tick and both trends reset to
            // undefined.
            if (this.value == null)
            {
                this.value = new Rational();
            }

            this.value.Set(value);
            this.tick = Tick.TickUndefined;
            this.trendOnDay = Trend.TrendUndefined;
            this.trendOnPrevious = Trend.TrendUndefined;
            isInitialized = true;
        }

        /// <summary>
        /// TRational Set mutator.
        /// </summary>
        /// <param name="value">Value.</param>
        public void Set(Rational value)
        {
            // The value is copied into an owned Rational through Assign. Tick and both trends
            // reset to undefined.
            if (this.value == null)
            {
                this.value = new Rational();
            }

            this.value.Assign(value);
            this.tick = Tick.TickUndefined;
            this.trendOnDay = Trend.TrendUndefined;
            this.trendOnPrevious = Trend.TrendUndefined;
            isInitialized = true;
        }

        /// <summary>
        /// TRational Set mutator.
        /// </summary>
        /// <param name="value">Value.</param>
        /// <param name="tick">Tick.</param>
        /// <param name="trendOnDay">Trend on day.</param>
        /// <param name="trendOnPrevious">Trend on previous.</param>
        public void Set(Rational value, Tick tick, Trend trendOnDay, Trend trendOnPrevious)
        {
            // All three enums are checked before any field changes, so a rejected call leaves the
            // object untouched.
            if (!IsValidTick(tick) || !IsValidTrend(trendOnDay) || !IsValidTrend(trendOnPrevious))
            {
                throw new BriroVio.Middleware.BrivaTec.MiddlewareException(StatusCode.StatusCodeInvalidParameter);
            }
            // The given Rational is stored as is rather than assigned into the existing instance
            // as the other Set overloads do.
            this.value = value;
            this.tick = tick;
            this.trendOnDay = trendOnDay;
            this.trendOnPrevious = trendOnPrevious;
            isInitialized = true;
        }

        #region Static Constructors and methods

        /* Generate tick description values. */
        private static readonly string[] tickDescriptionValues = GenerateTickDescriptionValues();
        private static string[] GenerateTickDescriptionValues()
        {
            Tick[] ticks = BriroVio.Middleware.Misc.EnumHelper.GetValues<Tick>();
            string[] result = new string[ticks.Length];

            foreach (Tick tick in ticks)
            {
                // The enum's integer value is used as the array index, so this relies on the
                // values being 0..n-1 with no gaps.
                result[(int)(tick)] = BriroVio.Middleware.Misc.EnumDescription.GetDescription(tick);
            }

            return (result);
        }

        /* Generate trend description values. */
        private static readonly string[] trendDescriptionValues = GenerateTrendDescriptionValues();
        private static string[] GenerateTrendDescriptionValues()
        {
            Trend[] trends = BriroVio.Middleware.Misc.EnumHelper.GetValues<Trend>();
            string[] result = new string[trends.Length];

            foreach (Trend trend in trends)
            {
                result[(int)(trend)] = BriroVio.Middleware.Misc.EnumDescription.GetDescription(trend);
            }

            return result;
        }

        /// <summary>
        /// Static tick description method.  Use this method to tranlate a raw tick value
        /// to a human readable output.
        /// </summary>
        /// <param name="tick">Tick to return description for.</param>
        /// <returns>Holds the string description of the tick value provided.</returns>
        public static string GetTickDescription(Tick tick)
        {
            // This indexes by the enum's integer value. A value outside the generated table throws
            // IndexOutOfRangeException.
            return (tickDescriptionValues[(int)(tick)]);
        }
        
        /// <summary>
        /// Static trend description method.  Use this method to tranlate a raw trend value
        /// to a human readable output.
        /// </summary>
        /// <param name="trend">Trend to return description for.</param>
        /// <returns>Holds the string description of the trend value provided.</returns>
        public static string GetTrendDescription(Trend trend)
        {
            return (trendDescriptionValues[(int)(trend)]);
        }

        #endregion

        #region Public methods
        /// <summary>
        /// Validates the length modifier and length by reference from the provided message and sets the input parameters
        /// appropriately.
        /// </summary>
        /// <param name="messageValidator">Message to validate.</param>
        /// <param name="serializedBodyOffset">Offset of the beginning of the serialized body. Updated by reference.</param>
        /// <param name="serializedBodyLength">Length of the serialized body. Updated by reference.</param>
        public static void ValidateSerializedLengthAndBody(BriroVio.Middleware.BrivaTec.MessageValidator messageValidator, ref int serializedBodyOffset, ref int serializedBodyLength)
        {
            // The starting offset is recorded first, so the body length is the number of bytes the
            // Rational body and the trend byte consumed together.
            int offset = messageValidator.Offset;
            /* Validate in two sections to isolate ref args. */
            serializedBodyOffset = offset;
            ValidateSerializedLengthAndBody(messageValidator, MaxSerializedBodyLengthUndefined);
            serializedBodyLength = messageValidator.Offset - offset;
        }

        /// <summary>
        /// String serialization routine.
        /// </summary>
        /// <returns>A string representation of this object.</returns>
        public override string ToString()
        {
            if (!Initialized)
            {
                return ("[NotInitialized]");
            }

            if (sbHelper == null)
            {
                sbHelper = new global::System.Text.StringBuilder();
            }
            sbHelper.Length = 0;

            // The output is value<tick day previous> with no separators, using the enum
            // description strings.
            sbHelper.Append(value.ToString());
            sbHelper.Append("<");
            
            /* Serialize Tick */
            sbHelper.Append(GetTickDescription(tick));
            
            /* Serialize Day Trend */
            sbHelper.Append(GetTrendDescription(trendOnDay));
            
            /* Serialize Previous Trend */
            sbHelper.Append(GetTrendDescription(trendOnPrevious));
            sbHelper.Append(">");

            return sbHelper.ToString();
        }

        /// <summary>
        /// Deserializes the object based on the string representation of this TRational object.
        /// </summary>
        /// <param name="messageValidator">Message to validate.</param>
        public override void FromString(BriroVio.Middleware.BrivaTec.MessageValidator messageValidator)
        {
            /* Find the starting and ending brackets. */
            byte[] message = messageValidator.Message;
            /* Offset to the opening brace.*/
            int index = 0;
            // The scan finds the first '<', and everything before it is parsed as the Rational.
            // Without a '<', the whole length is taken as the value.
            for (; index < messageValidator.Length && message[index] != '<'; index++) ;
            int rationalLength = index;
            /* Validate the value. */
            messageValidator.ValidateBytes(rationalLength);

            /* Slice out the int and initialize it. */
            Rational val = new Rational();
            BriroVio.Middleware.BrivaTec.MessageValidator localValidator = 
                new BriroVio.Middleware.BrivaTec.MessageValidator(message, rationalLength);
            val.FromString(localValidator);

            /* Check for the tick field. */
            Tick tick = Tick.TickUndefined;
            Trend trendOnDay = Trend.TrendUndefined;
            Trend trendOnPrevious = Trend.TrendUndefined;
            // The bracket part is optional. When present it is exactly "<" followed by a tick char
            // and a day and a previous trend char (each +, -, = or space), then ">".
            if (!messageValidator.IsEndOfMessage())
            {
                messageValidator.ValidateBytes(1, (byte)'<', (byte)'<');
                char tempChar = (char)messageValidator.ValidateByteCopy();
                switch (tempChar)
                {
                    case '=':
                        tick = Tick.TickUnchanged;
                        break;
                    case '+':
                        tick = Tick.TickUp;
                        break;
                    case '-':
                        tick = Tick.TickDown;
                        break;
                    case ' ':
                        tick = Tick.TickUndefined;
                        break;
                    default:
                        throw new BriroVio.Middleware.BrivaTec.MiddlewareException(StatusCode.StatusCodeOutOfRange);
                }
                tempChar = (char)messageValidator.ValidateByteCopy();
                switch (tempChar)
                {
                    case '+':
                        trendOnDay = Trend.TrendUp;
                        break;
                    case '-':
                        trendOnDay = Trend.TrendDown;
                        break;
                    case '=':
                        trendOnDay = Trend.TrendUnchanged;
                        break;
                    case ' ':
                        trendOnDay = Trend.TrendUndefined;
                        break;
                    default:
                        throw new BriroVio.Middleware.BrivaTec.MiddlewareException(StatusCode.StatusCodeOutOfRange);
                }
                tempChar = (char)messageValidator.ValidateByteCopy();
                switch (tempChar)
                {
                    case '+':
                        trendOnPrevious = Trend.TrendUp;
                        break;
                    case '-':
                        trendOnPrevious = Trend.TrendDown;
                        break;
                    case '=':
                        trendOnPrevious = Trend.TrendUnchanged;
                        break;
                    case ' ':
                        trendOnPrevious = Trend.TrendUndefined;
                        break;
                    default:
                        throw new BriroVio.Middleware.BrivaTec.MiddlewareException(StatusCode.StatusCodeOutOfRange);
                }
                messageValidator.ValidateBytes(1, (byte)'>', (byte)'>');
            }

            /* Verify there are no extra bytes. */
            if (!messageValidator.IsEndOfMessage())
            {
                throw new BriroVio.Middleware.BrivaTec.MiddlewareException(StatusCode.StatusCodeInvalidLength);
            }
            Set(val, tick, trendOnDay, trendOnPrevious);
        }

        /// <summary>
        /// Returns a string describing the expected FromString format.
        /// </summary>
        public override string GetFromStringFormat()
        {
            return "";
        }

        /// <summary>
        /// Deserializes the object based on the serialized length and body. This method validates the buffer using the
        /// ValidateSerializedLengthAndBody method before reading.
        /// </summary>
        /// <param name="messageValidator">Message to validate.</param>
        /// <param name="maxSerializedBodyLength">The maximum size of the serialized data.</param>
        public override void DeserializeLengthAndBody(BriroVio.Middleware.BrivaTec.MessageValidator messageValidator, long maxSerializedBodyLength)
        {
            Deserialize(messageValidator, maxSerializedBodyLength);
        }

        /// <summary>
        /// Deserializes the object based on the serialized length and body. This method validates the buffer using the
        /// ValidateSerializedLengthAndBody method before reading.
        /// </summary>
        /// <param name="messageValidator">Message to validate.</param>
        public override void DeserializeLengthAndBody(BriroVio.Middleware.BrivaTec.MessageValidator messageValidator)
        {
            DeserializeLengthAndBody(messageValidator, MaxSerializedBodyLengthUndefined);
        }

        #region Serialized body length definition

        /* FieldTypeTRational serialized form consists of the Rational field followed by
         * a single trend byte. */

        #region Serialized trend format definition

        /* FieldTypeTRational body */
        /* BYTE     Body of Rational object */
        /* BITS     RESERVED                    0xC0 */
        /* BITS     Tick                        0x30 */
        /* BITS     TrendOnDay                  0x0C */
        /* BITS     TrendOnPrevious             0x03 */

        #endregion

        /// <summary>
        /// Validates that the remaining serialized data and length encode an object
        /// of this type.
        /// </summary>
        /// <param name="messageValidator">Message to validate.</param>
        /// <param name="maxSerializedBodyLength">The maximum size of the serialized data.</param>
        internal static void ValidateSerializedLengthAndBody(BriroVio.Middleware.BrivaTec.MessageValidator messageValidator, long maxSerializedBodyLength)
        {
            // At least one byte must remain for the trend byte.
            if (maxSerializedBodyLength < 1)
            {
                throw new BriroVio.Middleware.BrivaTec.MiddlewareException(StatusCode.StatusCodeInvalidParameter);
            }

            /* Validate Rational body. */
            Rational.ValidateSerializedLengthAndBody(messageValidator, maxSerializedBodyLength - 1);

            /* Retrieve single byte for tick. */
            byte trendByte = messageValidator.ValidateByteCopy();

            // Only the tick is checked. Both trend fields are two bits wide, so they cannot exceed
            // three.
            if (!IsValidTick(TRational.SerializedTrendDefinitions.GetTick(serializedTrend: trendByte)))
            {
                throw new BriroVio.Middleware.BrivaTec.MiddlewareException(StatusCode.StatusCodeInvalidParameter);
            }
        }

        /// <summary>
        /// Deserializes the object based on the serialized length and body. This method performs no valdiation, and only
        /// reads the buffer.
        /// </summary>
        /// <param name="messageValidator">Message to validate.</param>
        /// <param name="maxSerializedBodyLength">The maximum size of the serialized data.</param>
        public override void Deserialize(BriroVio.Middleware.BrivaTec.MessageValidator messageValidator, long maxSerializedBodyLength)
        {
            if (maxSerializedBodyLength < 1)
            {
                throw new BriroVio.Middleware.BrivaTec.MiddlewareException(StatusCode.StatusCodeInvalidParameter);
            }

            /* De-serialize the Rational body. */
            if (this.value == null)
            {
                this.value = new Rational();
            }
            // One byte of the limit is kept back for the trend byte that follows the Rational
            // body.
            this.value.Deserialize(messageValidator, maxSerializedBodyLength - 1);

            /* Deserialize Tick, TrendOnDay, and TrendOnPrevious. */
            byte trendByte = messageValidator.ValidateByteCopy();
            // The tick is checked before any field is assigned, so a bad trend byte leaves the
            // tick and trend fields as they were. The Rational value has already been overwritten
            // at this point.
            if (!IsValidTick(TRational.SerializedTrendDefinitions.GetTick(serializedTrend: trendByte)))
            {
                throw new BriroVio.Middleware.BrivaTec.MiddlewareException(StatusCode.StatusCodeInvalidParameter);
            }

            this.tick = TRational.SerializedTrendDefinitions.GetTick(serializedTrend: trendByte);
            this.trendOnDay = TRational.SerializedTrendDefinitions.GetTrendOnDay(serializedTrend: trendByte);
            this.trendOnPrevious = TRational.SerializedTrendDefinitions.GetTrendOnPrevious(serializedTrend: trendByte);
            isInitialized = true;
        }

        /// <summary>
        /// Serializes the object into the given MessageBuilder beginning with the length modifier and
        /// length.
        /// </summary>
        /// <param name="messageBuilder">Message to deserialize from.</param>
        /// <param name="maxSerializedBodyLength">Maximum size of the serialized body.</param>
        public void SerializeLengthAndBody(BriroVio.Middleware.BrivaTec.MessageBuilder messageBuilder, long maxSerializedBodyLength)
        {
            Serialize(messageBuilder, maxSerializedBodyLength);
        }

        /// <summary>
        /// Serializes the object into the given MessageBuilder beginning with the length modifier and
        /// length.
        /// </summary>
        /// <param name="messageBuilder">Message to deserialize from.</param>
        public override void SerializeLengthAndBody(BriroVio.Middleware.BrivaTec.MessageBuilder messageBuilder)
        {
            SerializeLengthAndBody(messageBuilder, MaxSerializedBodyLengthUndefined);
        }

        /// <summary>
        /// Serializes the object into the provided MessageBuilder.
        /// </summary>
        /// <param name="messageBuilder">Message to serialize to.</param>
        /// <param name="maxSerializedBodyLength">The maximum size of the serialized data.</param>
        public override void Serialize(BriroVio.Middleware.BrivaTec.MessageBuilder messageBuilder, long maxSerializedBodyLength)
        {
            if (!Initialized)
            {
                throw new BriroVio.Middleware.BrivaTec.MiddlewareException(StatusCode.StatusCodeNotInitialized);
            }

            // At least one byte must remain for the trend byte.
            if (maxSerializedBodyLength < 1)
            {
                throw new BriroVio.Middleware.BrivaTec.MiddlewareException(StatusCode.StatusCodeInvalidParameter);
            }

            /* Serialize Rational body. */
            value.Serialize(messageBuilder, maxSerializedBodyLength - 1);

            byte trendByte = TRational.SerializedTrendDefinitions.GetSerializedTrend(tick: tick, trendOnDay: trendOnDay, trendOnPrevious: trendOnPrevious);
            messageBuilder.AppendByte(trendByte, BriroVio.Middleware.BrivaTec.Endian.EndianLittle);
        }

        /// <summary>
        /// Deep copy operation.
        /// </summary>
        /// <param name="fieldType">TRational instance to assign from.</param>
        public override void Assign(IFieldType fieldType)
        {
            /* Check for self assignment. */
            if (TRational.ReferenceEquals(fieldType, this))
            {
                return;
            }

            if (GetType() != fieldType.GetType())
            {
                throw new BriroVio.Middleware.BrivaTec.MiddlewareException(StatusCode.StatusCodeMismatch);
            }

            TRational v = (TRational)fieldType;

            // The initialized flag is copied even when the source is uninitialized. The value is
            // still assigned into an owned Rational.
            this.isInitialized = v.isInitialized;

            if (this.value == null)
            {
                this.value = new Rational();
            }
            this.value.Assign(v.value);

            this.trendOnDay = v.trendOnDay;
            this.trendOnPrevious = v.trendOnPrevious;
            this.tick = v.tick;
        }

        /// <summary>
        /// Returns the total number of bytes required to serialize this object.
        /// </summary>
        /// <returns>Total serialized length of this object.</returns>
        public override long GetSerializedLength()
        {
            // Add 1 for the trend byte that follows the Rational body.
            return this.value.GetSerializedLength() + 1;
        }
        #endregion

        #endregion

        /// <summary>
        /// Holds constant values for serializing in binary format used in this class's methods.
        /// </summary>
        private static class SerializedTrendDefinitions
        {
            /// <summary>
            /// These offsets count from the most significant bit: reserved is bits 7-6, tick 5-4,
            /// day trend 3-2 and previous trend 1-0, matching the shifts below.
            /// </summary>
            private const int RESERVED_OFFSET = 0;
            private const int RESERVED_LENGTH = 2;
            private const int TickOFFSET = 2;
            private const int TickLENGTH = 2;
            private const int TrendON_DAY_OFFSET = 4;
            private const int TrendON_DAY_LENGTH = 2;
            private const int TrendON_PREVIOUS_OFFSET = 6;
            private const int TrendON_PREVIOUS_LENGTH = 2;

            public static Tick GetTick(byte serializedTrend)
            {
                // The reserved bits 6-7 are discarded by the shift and mask, so any value there is
                // ignored on read.
                return (Tick)((serializedTrend >> 4) & 0x3);
            }
            public static Trend GetTrendOnDay(byte serializedTrend)
            {
                return (Trend)((serializedTrend >> 2) & 0x3);
            }
            public static Trend GetTrendOnPrevious(byte serializedTrend)
            {
                return (Trend)((serializedTrend) & 0x3);
            }
            public static byte GetSerializedTrend(Tick tick, Trend trendOnDay, Trend trendOnPrevious)
            {
                // Tick goes into bits 4-5, day trend into bits 2-3 and previous trend into bits
                // 0-1. Bits 6-7 stay zero. Example: values 1, 2 and 3 give 16 + 8 + 3 = 27.
                return (byte)(((int)tick << 4) | ((int)trendOnDay << 2) | ((int)trendOnPrevious));
            }

        }
    }
}
