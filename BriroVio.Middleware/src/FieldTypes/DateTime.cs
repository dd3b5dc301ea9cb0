using System;
using global::System.Text;

using BriroVio.Middleware.BrivaTec;

namespace BriroVio.Middleware.FieldTypes
{
    /// <summary>
    /// DateTime type, internally represented as a Date and Time
    /// </summary>
    public class DateTime : BaseFieldType, IComparable<DateTime>, IComparable, IEquatable<DateTime>
    {
        /// <summary>
        /// Type property that returns the field type.
        /// </summary>
        public new const FieldTypeEnum FieldType = FieldTypeEnum.FieldTypeDateTime;

        /// <summary>
        /// The date component. Not initialized in the default constructor.
        /// </summary>
        private Date date;

        /// <summary>
        /// The time componet. Not initialized in the default constructor.
        /// </summary>
        private Time time;

        /// <summary>
        /// Returns the Date component.
        /// </summary>
        public Date Date
        {
            get { return date; }
        }

        /// <summary>
        /// Returns the Time component.
        /// </summary>
        public Time Time
        {
            get { return time; }
        }

        /// <summary>
        /// Returns the hour component of the DateTime.
        /// This is a number between 0 and 23.
        /// </summary>
        public short Hour
        {
            get { return time.Hour; }
        }

        /// <summary>
        /// Returns the millisecond component of the DateTime.
        /// This is a number between 0 and 999, and is accurate
        /// down to 3 decimal places in seconds.
        /// </summary>
        public short Millisecond
        {
            get { return time.Millisecond; }
        }

        /// <summary>
        /// Returns the minute component of the DateTime.
        /// This is a number between 0 and 59.
        /// </summary>
        public short Minute
        {
            get { return time.Minute; }
        }

        /// <summary>
        /// Returns the second component of the DateTime.
        /// This is a number between 0 and 59.
        /// </summary>
        public short Second
        {
            get { return time.Second; }
        }

        /// <summary>
        /// Returns the day component of the DateTime.
        /// The result is a number between 1 and 31.
        /// </summary>
        public int Day
        {
            get { return date.Day; }
        }

        /// <summary>
        /// Returns the month component of the DateTime.
        /// The result is a number in the range [1..12].
        /// </summary>
        public int Month
        {
            get { return date.Month; }
        }

        /// <summary>
        /// Returns the year component of the DateTime.
        /// This is a number without adjustment.
        /// </summary>
        public int Year
        {
            get { return date.Year; }
        }

        /// <summary>
        /// Default construtor. The DateTime is not initialized. Use Set(), DateTime(Date, Time), DateTime(SysDateTime) or DateTime(FieldType) to set the date.
        /// </summary>
        public DateTime()
        {
            // Both parts always exist, even when uninitialized, so Assign and CompareTo never
            // dereference null.
            date = new Date();
            time = new Time();
        }

        /// <summary>
        /// Returns the FieldTypeEnum type.
        /// </summary>
        public override FieldTypeEnum Type
        {
            get { return FieldTypeEnum.FieldTypeDateTime; }
        }

        /// <summary>
        /// Copy constructor. Sets the DateTime to FieldType's value. FieldType must be of type FieldTypeDateTime.
        /// </summary>
        /// <param name="fieldType">Object to copy.</param>
        public DateTime(IFieldType fieldType)
            : this()
        {
            Assign(fieldType);
        }

        /// <summary>
        /// Value constructor. Sets the DateTime to the specified value.
        /// Throws a MiddlewareException if systemDateTime's year is not between 0 and 32767,
        /// if systemDateTime's month is not between 1 and 31,
        /// or if systemDateTime's time is invalid.
        /// </summary>
        /// <param name="systemDateTime">Microsoft .NET DateTime object.</param>
        public DateTime(global::System.DateTime systemDateTime)
            : this()
        {
            // Date and Time validate their own ranges and throw before isInitialized is set.
            date = new Date(systemDateTime);
            time = new Time(systemDateTime);
            isInitialized = true;
        }

        /// <summary>
        /// Value constructor. Sets the DateTime to the specified value.
        /// Throws a MiddlewareException if year is not between 0 and 32767,
        /// if month is not between 1 and 31,
        /// or if hour is not between 0 and 23,
        /// or if minute is not between 0 and 59,
        /// or if second is not between 0 and 59,
        /// </summary>
        /// <param name="year">Year value without adjustment.</param>
        /// <param name="month">Month value.</param>
        /// <param name="day">Day value.</param>
        /// <param name="hour">Hour value [0..23]</param>
        /// <param name="minute">Minute value [0..59].</param>
        /// <param name="second">Second value [0..59].</param>
        public DateTime(int year, int month, int day, int hour, int minute, int second)
            : this()
        {
            date = new Date(year, month, day);
            time = new Time(hour, minute, second);
            isInitialized = true;
        }

        /// <summary>
        /// Value constructor. Sets the DateTime to the specified value.
        /// Throws a MiddlewareException if year is not between 0 and 32767,
        /// if month is not between 1 and 31,
        /// or if hour is not between 0 and 23,
        /// or if minute is not between 0 and 59,
        /// or if second is not between 0 and 59,
        /// or if millisecond is not between 0 and 999.
        /// </summary>
        /// <param name="year">Year value without adjustment.</param>
        /// <param name="month">Month value.</param>
        /// <param name="day">Day value.</param>
        /// <param name="hour">Hour value [0..23]</param>
        /// <param name="minute">Minute value [0..59].</param>
        /// <param name="second">Second value [0..59].</param>
        /// <param name="millisecond">Millisecond value [0..999].</param>
        public DateTime(int year, int month, int day, int hour, int minute, int second, int millisecond)
            : this()
        {
            date = new Date(year, month, day);
            time = new Time(hour, minute, second, millisecond);
            isInitialized = true;
        }

        /// <summary>
        /// Creates a DateTime from a separate date and time.
        /// </summary>
        /// <param name="date">Date component.</param>
        /// <param name="time">Time component.</param>
        public DateTime(Date date, Time time)
            : this()
        {
            // The given objects are stored without copying, so later changes to them change this
            // DateTime too, and a null argument is kept as is.
            this.date = date;
            this.time = time;
            isInitialized = true;
        }

        /// <summary>
        /// Sets the DateTime to the specified value.
        /// </summary>
        /// <param name="date">Date component.</param>
        /// <param name="time">Time component.</param>
        public void Set(Date date, Time time)
        {
            this.date = date;
            this.time = time;
            isInitialized = true;
        }

        /// <summary>
        /// Sets the DateTime to the combination of julianDateTime and millisecond.
        /// Throws a MiddlewareException if julianDateTime does not convert to a valid date and time,
        /// or if millisecond is not between 0 and 999.
        /// </summary>
        /// <param name="julianDateTime">Julian Date combined with Julian Time component containing truncated seconds (seconds only, no milliseconds).</param>
        /// <param name="millisecond">Millisecond component.</param>
        /// <exception cref="MiddlewareException">Several MiddlwareException may be generated if there is a problem with the information. Basically this determines validity of the values.</exception>
        public void Set(long julianDateTime, long millisecond)
        {
            Date date = new Date();
            // A negative or out-of-range day number is rejected by Date.Set.
            date.Set(GetJulianDate(julianDateTime));
            Time time = new Time();
            // GetJulianTime always yields 0..86399 seconds, even for negative inputs.
            time.Set(GetJulianTime(julianDateTime), millisecond);
            Set(date, time);
        }

        #region IComparable interface

        /// <summary>
        /// Returns the hash code.
        /// </summary>
        /// <returns>This object's hash code.</returns>
        public override int GetHashCode()
        {
            // Summing the two hashes means equal DateTimes always share a hash, but different
            // date/time pairs can collide.
            return date.GetHashCode() + time.GetHashCode();
        }

        /// <summary>
        /// Tests to see if this object is equal to another object.
        /// </summary>
        /// <param name="o">Object to compare to.</param>
        /// <returns>True if this object is equal to o, false otherwise.</returns>
        public override bool Equals(object o)
        {
            if (o == null)
            {
                return false;
            }

            if (o.GetType() != GetType())
            {
                return false;
            }

            return CompareTo((DateTime)o) == 0;
        }

        /// <summary>
        /// Tests to see if the two values are equal.
        /// </summary>
        /// <param name="other">DateTime to compare to.</param>
        /// <returns>True if the two values are equal, false otherwise.</returns>
        public bool Equals(DateTime other)
        {
            if (ReferenceEquals(other, null))
            {
                return false;
            }

            return CompareTo(other) == 0;
        }

        /// <summary>
        /// Tests to see if the lhs and rhs are equal.
        /// </summary>
        /// <param name="lhs">DateTime on left hand side.</param>
        /// <param name="rhs">DateTime on right hand side.</param>
        /// <returns>True if lhs and rhs are equal, false otherwise.</returns>
        public static bool operator ==(DateTime lhs, DateTime rhs)
        {
            if (ReferenceEquals(lhs, null) && ReferenceEquals(rhs, null)) { return true; }
            if (ReferenceEquals(lhs, null)) { return false; }
            return lhs.Equals(rhs);
        }

        /// <summary>
        /// Tests to see if the lhs and rhs do not equal each other.
        /// </summary>
        /// <param name="lhs">DateTime on left hand side.</param>
        /// <param name="rhs">DateTime on right hand side.</param>
        /// <returns>True if lhs and rhs do not equal each other, false otherwise.</returns>
        public static bool operator !=(DateTime lhs, DateTime rhs)
        {
            return !(lhs == rhs);
        }

        /// <summary>
        /// Compares this DateTime with another DateTime
        /// </summary>
        /// <param name="rhs">DateTime to compare to.</param>
        /// <returns>
        /// Less than zero if this is earlier than rhs.
        /// Zero if this equals rhs.
        /// Greater than zero if this is later than rhs.
        /// </returns>
        public int CompareTo(DateTime rhs)
        {
            // The date is compared first and the time breaks ties, so uninitialized parts follow
            // the Date and Time ordering rules.
            int iRet = this.date.CompareTo(rhs.date);
            if (iRet != 0)
            {
                return iRet;
            }
            return this.time.CompareTo(rhs.time);
        }

        /// <summary>
        /// Compares this DateTime with another object.
        /// </summary>
        /// <param name="obj">Object to compare to.</param>
        /// <returns>
        /// Less than zero if this is earlier than rhs.
        /// Zero if this equals rhs.
        /// Greater than zero if this is later than rhs.
        /// </returns>
        public int CompareTo(object obj)
        {
            return CompareTo((DateTime)obj);
        }
        #endregion // IComparable interface

        /// <summary>
        /// Creates a datetime with the current UTC date and time.
        /// </summary>
        /// <returns>A DateTime object for now.</returns>
        public static DateTime CreateUtcDateTime()
        {
            return new DateTime(global::System.DateTime.UtcNow);
        }

        #region deserialize
        /// <summary>
        /// Performs necessary validations for parsing a serialized body
        /// </summary>
        /// <param name="messageValidator">Message validator</param>
        /// <param name="serializedBodyOffset">Serialized body offset within message being validated</param>
        /// <param name="serializedBodyLength">Serialized body length</param>
        public static void ValidateSerializedLengthAndBody(MessageValidator messageValidator, ref int serializedBodyOffset, ref int serializedBodyLength)
        {
            // validate the length plus the body
            serializedBodyOffset = messageValidator.Offset;
            ValidateSerializedLengthAndBody(messageValidator, MaxSerializedBodyLengthUndefined);
            serializedBodyLength = messageValidator.Offset - serializedBodyOffset;
        }

        #endregion // deserialize

        #region convert

        /// <summary>
        /// Returns this DateTime as a string type.
        /// </summary>
        /// <returns>This DateTime as a string.</returns>
        public override string ToString()
        {
            if (!Initialized)
            {
                return "[NotInitialized]";
            }

            if (sbHelper == null)
            {
                sbHelper = new StringBuilder();
            }

            sbHelper.Length = 0;
            sbHelper.Append(date.ToString());
            sbHelper.Append(" ");
            sbHelper.Append(time.ToString());
            return sbHelper.ToString();
        }

        /// <summary>
        /// Returns this DateTime as a string that optionally includes milliseconds.
        /// </summary>
        /// <param name="shouldDisplayMilliseconds">True to display milliseconds; False otherwise.</param>
        /// <returns>This DateTime as a string.</returns>
        public string ToString(bool shouldDisplayMilliseconds)
        {
            if (!Initialized)
            {
                return "[NotInitialized]";
            }

            if (sbHelper == null)
            {
                sbHelper = new StringBuilder();
            }

            sbHelper.Length = 0;
            sbHelper.Append(date.ToString());
            sbHelper.Append(" ");
            sbHelper.Append(time.ToString(shouldDisplayMilliseconds));
            return sbHelper.ToString();
        }

        /// <summary>
        /// Initializes this DateTime with a message like "2004-01-31 07:09:31.737"
        /// </summary>
        /// <param name="messageValidator">The message to validate</param>
        /// <exception cref="MiddlewareException">Thrown if messageValidator.Message does not contain a valid string representation of a date.</exception>
        public override void FromString(MessageValidator messageValidator)
        {
            // The raw buffer is scanned from index 0 up to Length for the first space; everything
            // before it is the date and everything after it is the time.
            byte[] message = messageValidator.Message;

            int i = 0;
            for (; i < messageValidator.Length; ++i)
            {
                if (message[i] == ' ')
                {
                    break;
                }
            }
            // Text without a space cannot be split into date and time and is rejected.
            if (i == messageValidator.Length)
            {
                throw new MiddlewareException(StatusCode.StatusCodeInvalidFormat);
            }

            String separator = " ";
            int dateOffset = i;
            // The time takes whatever remains after the date and a one-byte space. For example,
            // "2004-01-31 07:09:31.737" has length 23, so dateOffset is 10 and the time length is
            // 12.
            int timeOffset = messageValidator.Length - (dateOffset + separator.Length);

            // The outer validator is advanced over each part so that its end-of-message check at
            // the end covers the whole text.
            messageValidator.ValidateBytes(dateOffset);

            Date d = new Date();
            // Each part is parsed by its own validator limited to that substring, so the Date
            // parser sees the end of its message at the space.
            MessageValidator dateMessageValidator = new MessageValidator(message, dateOffset, messageValidator.MessageVersion, 0);
            d.FromString(dateMessageValidator);

            messageValidator.ValidateBytes(separator.Length, (byte)' ', (byte)' ');

            messageValidator.ValidateBytes(timeOffset);

            Time t = new Time();
            // The same validator is reused for the time, starting just after the space.
            dateMessageValidator.Initialize(message, timeOffset, messageValidator.MessageVersion, dateOffset + separator.Length);
            t.FromString(dateMessageValidator);

            if (!messageValidator.IsEndOfMessage())
            {
                throw new MiddlewareException(StatusCode.StatusCodeInvalidLength);
            }

            // Nothing is assigned until both parts have parsed successfully.
            Set(d, t);
        } // FromString

        /// <summary>
        /// Returns a string that defines the expected format for FromString.
        /// </summary>
        /// <returns>The expected format.</returns>
        public override string GetFromStringFormat()
        {
            return date.GetFromStringFormat() + " " + time.GetFromStringFormat();
        }

        #endregion convert

        #region serialize

        /// <summary>
        /// Initializes this DateTime with the specified serialized body.
        /// Maximum serialized length is obtained from GetMaximumSerializedLength()
        /// and the buffer is checked to see if it contains at least that much data.
        /// A MiddlewareException may be thrown if the buffer does not contain that much data or data is not properly formatted to build a valid date/time.
        /// </summary>
        /// <param name="messageValidator">Message validator</param>
        /// <param name="maxSerializedBodyLength">Maximum serialized body length specified by the containing message or; MaxSerializedBodyLengthUndefined, an invalid parameter exception is thrown if it isn't.</param>
        /// <exception cref="MiddlewareException">Several MiddlwareException may be generated if there is a problem with the information. Basically this determines validity of a the message based on the current message validator state with a user specified value override.</exception>
        public override void DeserializeLengthAndBody(MessageValidator messageValidator, long maxSerializedBodyLength)
        {
            Deserialize(messageValidator, maxSerializedBodyLength);
        }

        /// <summary>
        /// Initializes this DateTime with the specified serialized body.
        /// Maximum serialized length is obtained from GetMaximumSerializedLength(),
        /// and the buffer is checked to see if it contains at least that much data.
        /// A MiddlewareException may be thrown if the buffer does not contain that much data or data is not properly formatted to build a valid date/time.
        /// </summary>
        /// <param name="messageValidator">Message validator</param>
        /// <exception cref="MiddlewareException">Several MiddlwareException may be generated if there is a problem with the information. Basically this determines validity of a the message based on the current message validator state.</exception>
        public override void DeserializeLengthAndBody(MessageValidator messageValidator)
        {
            DeserializeLengthAndBody(messageValidator, MaxSerializedBodyLengthUndefined);
        }

        #region internal parsing methods
        /// <summary>
        /// Performs necessary validations for parsing a serialized body
        /// </summary>
        /// <param name="messageValidator">Message validator</param>
        /// <param name="maxSerializedBodyLength">Protocol specified maximum field length</param>
        internal static void ValidateSerializedLengthAndBody(MessageValidator messageValidator, long maxSerializedBodyLength)
        {
            // validate that this won't overrun our maximum serialized length
            long dateMaxSerializedBodyLength = GetDateMaxSerializedBodyLength(maxSerializedBodyLength);
            long timeMaxSerializedBodyLength = GetTimeMaxSerializedBodyLength(maxSerializedBodyLength);

            Date.ValidateSerializedLengthAndBody(messageValidator, dateMaxSerializedBodyLength);
            Time.ValidateSerializedLengthAndBody(messageValidator, timeMaxSerializedBodyLength);
        }

        /// <summary>
        /// Initializes this DateTime with the specified serialized body.
        /// </summary>
        /// <param name="messageValidator">Message validator.</param>
        /// <param name="maxSerializedBodyLength">The protocol specified serialized body length or MaxSerializedBodyLengthUndefined when the field has no length specifier</param>
        /// <exception cref="MiddlewareException">Several MiddlwareException may be generated if there is a problem with the information. Basically this determines validity of a the message based on the current message validator state with a user specified value override.</exception>
        public override void Deserialize(MessageValidator messageValidator, long maxSerializedBodyLength)
        {
            // validate that this won't overrun our maximum serialized length
            long dateMaxSerializedBodyLength = GetDateMaxSerializedBodyLength(maxSerializedBodyLength);
            long timeMaxSerializedBodyLength = GetTimeMaxSerializedBodyLength(maxSerializedBodyLength);

            Date newDate = new Date();
            // The date is read first and the time second, matching the write order in Serialize.
            newDate.Deserialize(messageValidator, dateMaxSerializedBodyLength);

            Time newTime = new Time();
            newTime.Deserialize(messageValidator, timeMaxSerializedBodyLength);

            // The parsed parts are swapped in only after both succeed, so a failure leaves this
            // object untouched.
            date = newDate;
            time = newTime;
            isInitialized = true;
        }

        /// <summary>
        /// Returns the maximum serialized length for date and validates the protocol max. length against date's max. possible length.
        /// </summary>
        /// <param name="maxSerializedBodyLength">The assumed maximum length of this DateTime.</param>
        /// <returns>Calculated Date length from a given DateTime max length.</returns>
        private static long GetDateMaxSerializedBodyLength(long maxSerializedBodyLength)
        {
            long dateMaxSerializedBodyLength;

            if (MaxSerializedBodyLengthUndefined != maxSerializedBodyLength)
            {
                dateMaxSerializedBodyLength = Date.GetMaxSerializedBodyLength();
                // A protocol length must leave room for at least one time byte beyond the 3-byte
                // date, so a value of 3 or less is rejected.
                if (dateMaxSerializedBodyLength >= maxSerializedBodyLength)
                {
                    throw new MiddlewareException(StatusCode.StatusCodeInvalidParameter);
                }
            }
            else
            {
                dateMaxSerializedBodyLength = MaxSerializedBodyLengthUndefined;
            }
            return dateMaxSerializedBodyLength;
        }

        /// <summary>
        /// Returns the maximum serialized length for time and validates the protocol max.
        /// length against time's max. possible length.
        /// </summary>
        /// <param name="maxSerializedBodyLength">The assumed maximum length of this DateTime.</param>
        /// <returns>Calculated subtraction of date's length from DateTime's max possible</returns>
        private static long GetTimeMaxSerializedBodyLength(long maxSerializedBodyLength)
        {
            long timeMaxSerializedBodyLength;

            if (MaxSerializedBodyLengthUndefined != maxSerializedBodyLength)
            {
                long dateMaxSerializedBodyLength = Date.GetMaxSerializedBodyLength();
                if (dateMaxSerializedBodyLength >= maxSerializedBodyLength)
                {
                    throw new MiddlewareException(StatusCode.StatusCodeInvalidParameter);
                }
                // The time gets whatever the protocol length leaves after the date. For example, a
                // length of 7 gives the time 4 bytes.
                timeMaxSerializedBodyLength = maxSerializedBodyLength - dateMaxSerializedBodyLength;
            }
            else
            {
                timeMaxSerializedBodyLength = MaxSerializedBodyLengthUndefined;
            }
            return timeMaxSerializedBodyLength;
        }
        #endregion // internal parsing methods

        /// <summary>
        /// Serializes this DateTime.
        /// </summary>
        /// <param name="messageBuilder">Message builder.</param>
        public override void SerializeLengthAndBody(MessageBuilder messageBuilder)
        {
            SerializeLengthAndBody(messageBuilder, MaxSerializedBodyLengthUndefined);
        }

        /// <summary>
        /// Serializes this DateTime.
        /// </summary>
        /// <param name="messageBuilder">Message builder.</param>
        /// <param name="maxSerializedBodyLength">Protocol specified maximum serialized body length for this DateTime.</param>
        public void SerializeLengthAndBody(MessageBuilder messageBuilder, long maxSerializedBodyLength)
        {
            Serialize(messageBuilder, maxSerializedBodyLength);
        }

        /// <summary>
        /// Serializes this DateTime.
        /// </summary>
        /// <param name="messageBuilder">Message builder.</param>
        /// <param name="maxSerializedBodyLength">Protocol specified maximum serialized body length for this DateTime.</param>
        public override void Serialize(MessageBuilder messageBuilder, long maxSerializedBodyLength)
        {
            if (!Initialized)
            {
                throw new MiddlewareException(StatusCode.StatusCodeNotInitialized);
            }

            long dateMaxSerializedBodyLength = GetDateMaxSerializedBodyLength(maxSerializedBodyLength);
            long timeMaxSerializedBodyLength = GetTimeMaxSerializedBodyLength(maxSerializedBodyLength);

            date.Serialize(messageBuilder, dateMaxSerializedBodyLength);
            time.Serialize(messageBuilder, timeMaxSerializedBodyLength);
        } // Serialize

        #endregion // serialize

        #region overrides

        /// <summary>
        /// Sets this field type to the value of another field type.
        /// Throws a MiddlewareException if the field types are incompatible.
        /// </summary>
        /// <param name="fieldType">Field type to copy.</param>
        public override void Assign(IFieldType fieldType)
        {
            // Special case: assigning self to self.
            if (ReferenceEquals(fieldType, this))
            {
                return;
            }

            if (GetType() != fieldType.GetType())
            {
                throw new MiddlewareException(StatusCode.StatusCodeMismatch);
            }

            DateTime source = (DateTime)fieldType;

            // The flag is copied before the parts, and each part copies or resets itself to match
            // its source.
            isInitialized = source.isInitialized;
            date.Assign(source.date);
            time.Assign(source.time);
        }

        /// <summary>
        /// Returns the maximum number of bytes required to represent a serialized body.
        /// </summary>
        /// <returns>Serialized body length.</returns>
        public override long GetSerializedLength()
        {
            return date.GetSerializedLength() + time.GetSerializedLength();
        }

        /// <summary>
        /// Returns the maximum number of bytes required to represent a DateTime field.
        /// </summary>
        /// <param name="shouldSerializeMilliseconds">True to account for milliseconds element, false to ignore it when built into this value result.</param>
        /// <returns>Maximum number of bytes required to represent a DateTime serialized field.</returns>
        public static long GetMaxSerializedLength(bool shouldSerializeMilliseconds)
        {
            return Date.GetMaxSerializedLength() + Time.GetMaxSerializedLength(shouldSerializeMilliseconds);
        }

        /// <summary>
        /// Returns the maximum number of bytes required to represent a DateTime serialized body.
        /// </summary>
        /// <param name="shouldSerializeMilliseconds">True to account for milliseconds element, false to ignore it when built into this value result.</param>
        /// <returns>Maximum number of bytes required to represent a DateTime serialized body.</returns>
        public static long GetMaxSerializedBodyLength(bool shouldSerializeMilliseconds)
        {
            return Date.GetMaxSerializedBodyLength() + Time.GetMaxSerializedBodyLength(shouldSerializeMilliseconds);
        }

        #endregion // overrides

        #region utilities

        /// <summary>
        /// Returns the Julian date given a Julian DateTime.
        /// </summary>
        /// <param name="julianDateTime">Julian Date and time in seconds.</param>
        /// <returns>The Julian Date.</returns>
        public static int GetJulianDate(long julianDateTime)
        {
            // This is floor division: for negative seconds the quotient is moved down one day. For
            // example, -1 gives day -1 and not 0.
            return (int)(julianDateTime / 86400 +
                (julianDateTime < 0 && (julianDateTime % 86400) != 0 ? -1 : 0));
        }

        /// <summary>
        /// Returns the Julian time given a Julian DateTime.
        /// </summary>
        /// <param name="julianDateTime">Julian Date and time in seconds.</param>
        /// <returns>The Julian Time in seconds of the day [0..86399].</returns>
        public static int GetJulianTime(long julianDateTime)
        {
            // Adding 86400 before the second modulo folds negative remainders into range: -1 gives
            // 86399.
            return (int)((86400 + (julianDateTime % 86400)) % 86400);
        }

        /// <summary>
        /// This static method converts Year, Month, Day, Hour, Minute, Second
        /// </summary>
        /// <returns>number of seconds since January 1, 4713BC</returns>
        public static long ConvertGregorianToJulianDateTime(int year, int month, int day, short hour, short minute, short second)
        {
            // The multiplier is long so that day numbers times 86400 do not overflow int.
            return (Date.ConvertGregorianToJulianDate(year, month, day) * 86400L) +
                Time.ConvertGregorianToJulianTime(hour, minute, second);
        }

        /// <summary>
        /// Creates a DateTime using the current local date and time with the current culture.
        /// </summary>
        /// <returns>DateTime for now.</returns>
        public static DateTime CreateLocalDateTime()
        {
            global::System.DateTime systemDateTime = global::System.DateTime.Now;
            return new DateTime(systemDateTime);
        }

        /// <summary>
        /// Get the .NET 2.0 DateTime
        /// </summary>
        /// <returns>.NET 2.0 DateTime</returns>
        public global::System.DateTime GetSystemDateTime()
        {
            if (!Initialized)
            {
                throw new MiddlewareException(StatusCode.StatusCodeNotInitialized);
            }

            // The conversion throws for years outside 1..9999, which a Date can otherwise hold.
            global::System.DateTime dt = new global::System.DateTime(Year, Month, Day,
                Hour, Minute, Second, Millisecond);
            return dt;
        }

        /// <summary>
        /// Get DateTime in total number of milliseconds
        /// </summary>
        /// <returns>Returns number of milliseconds</returns>
        public long GetTotalMilliseconds()
        {
            if (!Initialized)
            {
                throw new MiddlewareException(StatusCode.StatusCodeNotInitialized);
            }

            // This is the Julian seconds times 1000 plus milliseconds; adding or subtracting on
            // this count carries correctly across day boundaries.
            return (ConvertGregorianToJulianDateTime(date.Year, date.Month, date.Day, time.Hour, time.Minute, time.Second) * 1000) +
                time.Millisecond;
        }

        /// <summary>
        /// Add a time stored in the variable 'time' to the DateTime object.
        /// </summary>
        /// <param name="rhs">The item to add.</param>
        public void Add(Time rhs)
        {
            if (!rhs.Initialized)
            {
                throw new MiddlewareException(StatusCode.StatusCodeNotInitialized);
            }

            Add(new Milliseconds(rhs.GetTotalMilliseconds()));
        }

        /// <summary>
        /// Add a Days to this DateTime stored in days.
        /// </summary>
        /// <param name="days">The item to add.</param>
        public void Add(Days days)
        {
            // Only the date changes, so the time of day stays as it is; an uninitialized DateTime
            // fails inside Date.Add.
            date.Add(new Days(days.Value));
        }

        /// <summary>
        /// Add a Hours to this DateTime stored in hours.
        /// </summary>
        /// <param name="hours">The item to add.</param>
        public void Add(Hours hours)
        {
            // The multiplication is done in long, but a very large hour count can still overflow
            // before Add checks its range.
            Add(new Milliseconds(hours.Value * 3600000));
        }

        /// <summary>
        /// Add a Minutes to this DateTime stored in minutes.
        /// </summary>
        /// <param name="minutes">The item to add.</param>
        public void Add(Minutes minutes)
        {
            Add(new Milliseconds(minutes.Value * 60000));
        }

        /// <summary>
        /// Add a Seconds to this DateTime stored in seconds.
        /// </summary>
        /// <param name="seconds">The item to add.</param>
        public void Add(Seconds seconds)
        {
            Add(new Milliseconds(seconds.Value * 1000));
        }

        /// <summary>
        /// Subtract a time stored in the variable 'time' from this DateTime.
        /// </summary>
        /// <param name="rhs">The item to subtract.</param>
        public void Subtract(Time rhs)
        {
            if (!rhs.Initialized)
            {
                throw new MiddlewareException(StatusCode.StatusCodeNotInitialized);
            }

            Subtract(new Milliseconds(rhs.GetTotalMilliseconds()));
        }

        /// <summary>
        /// Subtract a Days from this DateTime stored in days.
        /// </summary>
        /// <param name="days">The item to subtract.</param>
        public void Subtract(Days days)
        {
            date.Subtract(new Days(days.Value));
        }

        /// <summary>
        /// Subtract a Hours from this DateTime stored in hours.
        /// </summary>
        /// <param name="hours">The item to subtract.</param>
        public void Subtract(Hours hours)
        {
            Subtract(new Milliseconds(hours.Value * 3600000));
        }

        /// <summary>
        /// Subtract a Minutes from this DateTime stored in minutes.
        /// </summary>
        /// <param name="minutes">The item to subtract.</param>
        public void Subtract(Minutes minutes)
        {
            Subtract(new Milliseconds(minutes.Value * 60000));
        }

        /// <summary>
        /// Subtract a Seconds from this DateTime stored in seconds.
        /// </summary>
        /// <param name="seconds">The item to subtract.</param>
        public void Subtract(Seconds seconds)
        {
            Subtract(new Milliseconds(seconds.Value * 1000));
        }

        /// <summary>
        /// Subtract a Milliseconds from this DateTime stored in milliseconds
        /// </summary>
        /// <param name="milliseconds">The item to subtract.</param>
        public void Subtract(Milliseconds milliseconds)
        {
            if (!Initialized)
            {
                throw new MiddlewareException(StatusCode.StatusCodeNotInitialized);
            }

            if (0 != milliseconds.Value)
            {
                long totalMilliseconds = GetTotalMilliseconds();
                // The result must not fall below zero, and a negative amount must not overflow
                // Int64.
                if ((milliseconds.Value > 0 && milliseconds.Value > totalMilliseconds) ||
                    (milliseconds.Value < 0 && -milliseconds.Value > (Int64.MaxValue - totalMilliseconds)))
                {
                    throw new MiddlewareException(StatusCode.StatusCodeInvalidParameter);
                }

                totalMilliseconds -= milliseconds.Value;
                // Splitting into whole seconds and the remaining milliseconds matches Set(long,
                // long); the total is non-negative here, so both parts are non-negative.
                Set(totalMilliseconds / 1000, totalMilliseconds % 1000);
            }

        } // Subtract

        /// <summary>
        /// Add a Milliseconds to this DateTime stored in milliseconds.
        /// </summary>
        /// <param name="milliseconds">The item to add.</param>
        public void Add(Milliseconds milliseconds)
        {
            if (!Initialized)
            {
                throw new MiddlewareException(StatusCode.StatusCodeNotInitialized);
            }

            if (0 != milliseconds.Value)
            {
                long totalMilliseconds = GetTotalMilliseconds();
                if ((milliseconds.Value > 0 && milliseconds.Value > (Int64.MaxValue - totalMilliseconds)) ||
                    (milliseconds.Value < 0 && -milliseconds.Value > totalMilliseconds))
                {
                    throw new MiddlewareException(StatusCode.StatusCodeInvalidParameter);
                }

                totalMilliseconds += milliseconds.Value;
                Set(totalMilliseconds / 1000, totalMilliseconds % 1000);
            }
        } // Add

        /// <summary>
        /// Returns the Julian date and time in seconds when all components are valid
        /// </summary>
        /// <returns>The number of seconds since January 1, 4713BC.</returns>
        /// <exception cref="MiddlewareException">Throws a MiddlewareException if either Date or Time are incorrect or uninitialized.</exception>
        public long Get()
        {
            if (!Initialized)
            {
                throw new MiddlewareException(StatusCode.StatusCodeNotInitialized);
            }

            return ConvertGregorianToJulianDateTime(date.Year, date.Month, date.Day,
                                                    time.Hour, time.Minute, time.Second);
        }

        /// <summary>
        /// Sets this DateTime to the specified value.
        /// </summary>
        /// <param name="d">Microsoft .NET DateTime structure.</param>
        /// <exception cref="MiddlewareException">Throws a MiddlewareException if the value is invalid.</exception>
        public void Set(global::System.DateTime d)
        {
            // The date is set before the time; if the time then throws, the date has already
            // changed.
            date.Set(d.Year, d.Month, d.Day);
            time.Set(d.Hour, d.Minute, d.Second, d.Millisecond);
            isInitialized = true;
        }

        /// <summary>
        /// Gets serialized length for DateTime, given the actual buffer in memory and its offset - reading the contained object's information in that location
        /// </summary>
        /// <param name="serializedBody">The raw array where date and time information to extract a length from (capable of calculating milliseconds and missing length specifier capabilities).</param>
        /// <param name="offset">The location in the serializedBody to start at.</param>
        /// <returns>Length for serializedBody given its offset (size includes separately encoded length inidicator)</returns>
        public static int GetSerializedBodyLength(byte[] serializedBody, int offset)
        {
            // The date body is a fixed 3 bytes, and the time's length is read from the bytes that
            // follow it.
            return Date.GetMaxSerializedBodyLength() + Time.GetSerializedBodyLength(serializedBody, offset + Date.GetMaxSerializedBodyLength());
        }

        #endregion // utilities
    } // DateTime
} // namespace BriroVio.Middleware.FieldTypes
