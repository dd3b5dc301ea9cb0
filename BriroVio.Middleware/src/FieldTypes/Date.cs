using System;
using global::System.Text;

using BriroVio.Middleware.BrivaTec;

namespace BriroVio.Middleware.FieldTypes
{
    /// <summary>
    /// Date type without time component, internally represented Gregorian calendar year, month and day
    /// </summary>
    public class Date : BaseFieldType, IComparable<Date>, IComparable, IEquatable<Date>
    {
        /// <summary>
        /// Type property that returns the field type.
        /// </summary>
        public new const FieldTypeEnum FieldType = FieldTypeEnum.FieldTypeDate;

        #region static methods

        /// <summary>
        /// Constant values for date computation
        /// </summary>
        private const int MonthsPerYear = 12;
        private const int DaysPerWeek = 7;
        private const int DaysPerMonth = 31;
        /// <summary>
        /// Constant bit-field offsets and lengths for serializing
        /// </summary>
        private const int DayOffset = 0, DayLength = 5;
        /// <summary>
        /// Month occupies bits 5..8 above the 5 day bits, so a month of 12 is stored as 12 &lt;&lt;
        /// 5 = 384.
        /// </summary>
        private const int MonthOffset = 5, MonthLength = 4;
        /// <summary>
        /// Year occupies bits 9..23; together the three fields fill 24 bits, which is exactly the 3
        /// bytes of a serialized body.
        /// </summary>
        private const int YearOffset = 9, YearLength = 15;
        private const int MaxOffset = YearOffset + YearLength; // 24
        /// <summary>
        /// Date fields maximum values
        /// </summary>
        private const int MaxDay = 31;      // (2^5)  -1
        /// <summary>
        /// The mask admits values up to 15 when decoding, but Set rejects any month above 12, so
        /// the spare codes 13..15 never produce a Date.
        /// </summary>
        private const int MaxMonth = 15;    // (2^4)  -1
        private const int MaxYear = 32767;  // (2^15) -1
        /// <summary>
        /// The body is always exactly 3 bytes; every serialize and deserialize path here rejects a
        /// protocol length other than this unless the length is undefined.
        /// </summary>
        private const int MaxSerializedBodyLength = 3;  // (MaxOffset + 7(1/2 byte slack)) / 8

        /// <summary>
        /// Indexed by month - 1, so callers must pass a month in 1..12 or the lookup throws an
        /// index exception; February leap days are added by GetDaysInMonth.
        /// </summary>
        private static int[] daysInMonthList = { 31, 28, 31, 30, 31, 30, 31, 31, 30, 31, 30, 31 };
        #endregion

        /// <summary>
        /// Year, month and day stay zero until a Set succeeds; isInitialized, not these fields,
        /// tells whether the value is meaningful.
        /// </summary>
        private int year;
        private int month;
        private int day;

        /// <summary>
        /// Default constructor. The date is not initialized. Use Set(), Date(int, int, int), Date(SysDateTime) or Date(FieldType) to set the date.
        /// </summary>
        public Date()
        {
            // All field values are assigned to zero by default
        }

        /// <summary>
        /// Returns the year component of the Date.
        /// This is a number without adjustment - i.e. the year 2000 is 2000.
        /// </summary>
        public int Year
        {
            get { return year; }
        }

        /// <summary>
        /// Returns the month component of the Date.
        /// The result is a number between 1 and 12.
        /// </summary>
        public int Month
        {
            get { return month; }
        }

        /// <summary>
        /// Returns the day component of the Date.
        /// The result is a number between 1 and 31.
        /// </summary>
        public int Day
        {
            get { return day; }
        }

        /// <summary>
        /// Returns the FieldTypeEnum type.
        /// </summary>
        public override FieldTypeEnum Type
        {
            get { return FieldTypeEnum.FieldTypeDate; }
        }

        /// <summary>
        /// Copy constructor. Sets the Date to FieldType's value. FieldType must be of type FieldTypeDate.
        /// </summary>
        /// <param name="fieldType">Object to copy.</param>
        public Date(IFieldType fieldType)
            : this()
        {
            // Assign throws on a type mismatch, so constructing from a non-Date field fails rather
            // than leaving an uninitialized Date.
            Assign(fieldType);
        }

        /// <summary>
        /// Value constructor. Sets the date to the specified value.
        /// Throws a MiddlewareException if systemDateTime's year is not between 0 and 32767 or if systemDateTime's month is not between 1 and 31.
        /// </summary>
        /// <param name="systemDateTime">Microsoft .NET DateTime object.</param>
        public Date(global::System.DateTime systemDateTime)
            : this()
        {
            Set(systemDateTime);
        }

        /// <summary>
        /// Value constructor. Sets the date to the specified value.
        /// Throws a MiddlewareException if year is not between 0 and 32767 or if month is not between 1 and 31.
        /// </summary>
        /// <param name="year">Year value without adjustment.</param>
        /// <param name="month">Month value.</param>
        /// <param name="day">Day value.</param>
        public Date(int year, int month, int day)
            : this()
        {
            Set(year, month, day);
        }

        /// <summary>
        /// Sets the date to the specified value.
        /// Throws a MiddlewareException if systemDateTime's year is not between 0 and 32767 or if systemDateTime's month is not between 1 and 31.
        /// </summary>
        /// <param name="systemDateTime">Microsoft .NET DateTime object.</param>
        private void Set(global::System.DateTime systemDateTime)
        {
            // Only the calendar part of the DateTime is kept; the time of day is dropped.
            Set(systemDateTime.Year, systemDateTime.Month, systemDateTime.Day);
        }

        /// <summary>
        /// Sets the date to the specified value.
        /// Throws a MiddlewareException if the values do not form a valid date.
        /// </summary>
        /// <param name="year">Year value without adjustment.</param>
        /// <param name="month">Month value.</param>
        /// <param name="day">Day value.</param>
        public void Set(int year, int month, int day)
        {
            // we need to preemptively toss bogus values to avoid exceptions when we look up the number of days in the given month
            if (year < 0 || year > MaxYear || month < 1 || month > 12 || day < 1 || day > GetDaysInMonth(year, month))
            {
                // The month range check must come first, because GetDaysInMonth indexes the month
                // table and would throw an index exception for a month outside 1..12. Day and year
                // are also checked against their lower bounds here.
                throw new MiddlewareException(StatusCode.StatusCodeInvalidParameter);
            }

            // Fields are written only after validation, so a rejected value leaves the previous
            // date and initialized state unchanged.
            this.year = year;
            this.month = month;
            this.day = day;

            isInitialized = true;
        }

        /// <summary>
        /// Sets the date to the specified value.
        /// Throws a MiddlewareException if julianDate does not convert to a valid date.
        /// </summary>
        /// <param name="julianDate">Date's number of days since January 1, 4713 BC according to the Gregorian proleptic calendar.</param>
        public void Set(int julianDate)
        {
            int year = 0;
            int month = 0;
            int day = 0;

            // The conversion may yield out-of-range parts for extreme day numbers, so each part is
            // checked below before it is stored.
            ConvertJulianToGregorianDate(julianDate, ref year, ref month, ref day);

            // The month bounds come before GetDaysInMonth so that the lookup always receives an
            // index in 1..12.
            if (year < 0 || year > MaxYear || month < 1 || month > 12 || day < 1 || day > GetDaysInMonth(year, month))
            {
                throw new MiddlewareException(StatusCode.StatusCodeInvalidParameter);
            }

            this.year = year;
            this.month = month;
            this.day = day;

            isInitialized = true;
        }

        /// <summary>
        /// Converts a single Julian Date into Gregorian Year, Month, Day.
        /// Julian Date in this context is a unique identifier counting all day of the Gregorian Date (January 1, 4713BC being zero)
        /// </summary>
        /// <param name="julianDate">Date's number of days since January 1, 4713 BC according to the Gregorian proleptic calendar.</param>
        /// <param name="year">Year value without adjustment.</param>
        /// <param name="month">Month value.</param>
        /// <param name="day">Day value.</param>
        public void ConvertJulianToGregorianDate(int julianDate, ref int year, ref int month, ref int day)
        {
            // This is the Fliegel and Van Flandern integer algorithm and the inverse of
            // ConvertGregorianToJulianDate. Every division truncates, and the intermediate steps
            // depend on that. For example, day number 2451545 gives 2000-01-01.
            int i = julianDate + 68569;
            int j = 4 * i / 146097;
            i -= (146097 * j + 3) / 4;
            int k = 4000 * (i + 1) / 1461001;
            i = i - 1461 * k / 4 + 31;
            int l = 80 * i / 2447;
            day = i - 2447 * l / 80;
            i = l / 11;
            month = l + 2 - 12 * i;
            // The year is rebuilt from centuries (j), years within the century (k) and the
            // March-based year rollover (i), so January and February fall in the following year.
            year = 100 * (j - 49) + k + i;
        }

        /// <summary>
        /// Returns the number of days in the given month of the given year.
        /// </summary>
        /// <param name="year">Year value without adjustment.</param>
        /// <param name="month">Month value [1..12].</param>
        /// <returns>Number of days in the month.</returns>
        public static int GetDaysInMonth(int year, int month)
        {
            // February gains one day only in a leap year, so GetDaysInMonth(2000, 2) is 29 and
            // GetDaysInMonth(1900, 2) is 28.
            return daysInMonthList[month - 1] + ((2 == month && IsLeapYear(year)) ? 1 : 0);
        }

        /// <summary>
        /// Tests whether the given year is a Gregorian leap year.
        /// </summary>
        /// <param name="year">Year value without adjustment.</param>
        /// <returns>True if year is a leap year, false otherwise.</returns>
        private static bool IsLeapYear(int year)
        {
            // The Gregorian rule: a year divisible by 4 is a leap year unless it is a century
            // year, and century years are leap years only when divisible by 400.
            if (year % 4 != 0)
            {
                return false;
            }

            if (year % 100 != 0)
            {
                return true;
            }

            return year % 400 == 0;
        }

        #region IComparable interface

        /// <summary>
        /// Returns the hash code.
        /// </summary>
        /// <returns>This object's hash code.</returns>
        public override int GetHashCode()
        {
            unchecked
            {
                // The hash multiplies by a prime for each field so that swapped parts hash
                // differently; uninitialized dates all share the hash of 0,0,0.
                int hash = 17;
                hash = hash * 37 + year;
                hash = hash * 37 + month;
                hash = hash * 37 + day;
                return hash;
            }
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

            // Equality is defined through CompareTo, so two uninitialized dates are equal.
            return CompareTo((Date)o) == 0;
        }

        /// <summary>
        /// Tests to see if the two dates are equal.
        /// </summary>
        /// <param name="other">Date to compare to.</param>
        /// <returns>True if the two dates are equal, false otherwise.</returns>
        public bool Equals(Date other)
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
        /// <param name="lhs">Date on left hand side.</param>
        /// <param name="rhs">Date on right hand side.</param>
        /// <returns>True if lhs and rhs are equal, false otherwise.</returns>
        public static bool operator ==(Date lhs, Date rhs)
        {
            // Two null references count as equal. A null on the left alone is unequal, and a null
            // on the right alone is handled by Equals.
            if (ReferenceEquals(lhs, null) && ReferenceEquals(rhs, null)) { return true; }
            if (ReferenceEquals(lhs, null)) { return false; }
            return lhs.Equals(rhs);
        }

        /// <summary>
        /// Tests to see if the lhs and rhs do not equal each other.
        /// </summary>
        /// <param name="lhs">Date on left hand side.</param>
        /// <param name="rhs">Date on right hand side.</param>
        /// <returns>True if lhs and rhs do not equal each other, false otherwise.</returns>
        public static bool operator !=(Date lhs, Date rhs)
        {
            return !(lhs == rhs);
        }

        /// <summary>
        /// Compares this Date with another Date
        /// </summary>
        /// <param name="rhs">Date to compare to.</param>
        /// <returns>
        /// Less than zero if this is earlier than rhs.
        /// Zero if this equals rhs.
        /// Greater than zero if this is after than rhs.
        /// </returns>
        public int CompareTo(Date rhs)
        {
            int iRet = 0;

            // An uninitialized date sorts before every initialized one, and two uninitialized
            // dates compare as equal.
            if (!Initialized)
            {
                iRet = rhs.Initialized ? -1 : 0;
            }
            else
            {
                if (!rhs.Initialized)
                {
                    iRet = 1;
                }
                else
                {
                    // The fields are compared from most to least significant, which matches
                    // chronological order.
                    if (year > rhs.year)
                    {
                        iRet = 1;
                    }
                    else if (year < rhs.year)
                    {
                        iRet = -1;
                    }
                    else if (month > rhs.month)
                    {
                        iRet = 1;
                    }
                    else if (month < rhs.month)
                    {
                        iRet = -1;
                    }
                    else if (day > rhs.day)
                    {
                        iRet = 1;
                    }
                    else if (day < rhs.day)
                    {
                        iRet = -1;
                    }
                }
            }
            return iRet;
        } // CompareTo

        /// <summary>
        /// Compares this Date with another object.
        /// </summary>
        /// <param name="obj">Object to compare to.</param>
        /// <returns>
        /// Less than zero if this is less than rhs.
        /// Zero if this equals rhs.
        /// Greater than zero if this is after than rhs.
        /// </returns>
        public int CompareTo(object obj)
        {
            // Passing a non-Date object throws InvalidCastException from the cast.
            return CompareTo((Date)obj);
        }
        #endregion // IComparable interface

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
            // The validator offset advances by the full body, so subtracting the starting offset
            // yields the length that was consumed.
            ValidateSerializedLengthAndBody(messageValidator, MaxSerializedBodyLengthUndefined);
            serializedBodyLength = messageValidator.Offset - serializedBodyOffset;
        }

        #endregion // deserialize

        #region convert

        /// <summary>
        /// Returns this Date as a string type.
        /// </summary>
        /// <returns>This Date as a string.</returns>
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
            sbHelper.Append(year);
            sbHelper.Append("-");
            if (month < 10)
            {
                sbHelper.Append("0");
            }
            sbHelper.Append(month);
            sbHelper.Append("-");
            if (day < 10)
            {
                sbHelper.Append("0");
            }
            sbHelper.Append(day);
            return sbHelper.ToString();
        } // ToString

        /// <summary>
        /// Initializes this Date with a message like "2004-01-31"
        /// </summary>
        /// <param name="messageValidator">The message to validate</param>
        /// <exception cref="MiddlewareException">Thrown if messageValidator.Message does not contain a valid string representation of a date.</exception>
        public override void FromString(MessageValidator messageValidator)
        {
            // The year is read as 4 ASCII digits with no explicit range limit, so years are
            // limited to 0..9999 in text form.
            int year = (int)messageValidator.ValidateUnsignedAsciiIntegral(4);
            // The separator byte is consumed without checking its value.
            messageValidator.ValidateBytes(1); // validate the separator

            // A month of 0 is accepted here but rejected later by Set, because the day bound below
            // cannot be computed for month 0.
            int month = (int)messageValidator.ValidateUnsignedAsciiIntegralInt(2, 0, 12);
            messageValidator.ValidateBytes(1); // validate the separator

            // If month is 0, GetDaysInMonth() will cause an exception. In this case, we simply pass 0 for the day since we'll get an exception anyway.
            int day = (int)messageValidator.ValidateUnsignedAsciiIntegralInt(2, 0, (uint)((month != 0) ? GetDaysInMonth(year, month) : 0));

            // Trailing bytes after the day make the whole text invalid.
            if (!messageValidator.IsEndOfMessage())
            {
                throw new MiddlewareException(StatusCode.StatusCodeInvalidLength);
            }

            // Set performs the final validation, so a partly parsed value never changes this
            // object.
            Set(year, month, day);
        } // FromString

        /// <summary>
        /// Returns a string that defines the expected format for FromString.
        /// </summary>
        /// <returns>The expected format.</returns>
        public override string GetFromStringFormat()
        {
            return "yyyy-mm-dd";
        }

        #endregion convert

        #region serialize

        /// <summary>
        /// Initializes this Date with the specified serialized body.
        /// Length is obtained from GetMaximumSerializedBodyLength()
        /// and the buffer is checked to see if it contains at least that much data.
        /// A MiddlewareException is thrown if the buffer does not contain that much data.
        /// </summary>
        /// <param name="messageValidator">Message validator</param>
        /// <param name="maxSerializedBodyLength">Maximum serialized body length specified by the containing message or; MaxSerializedBodyLengthUndefined, an invalid parameter exception is thrown if it isn't.</param>
        /// <exception cref="MiddlewareException">Several MiddlwareException may be generated if there is a problem with the information. Basically this determines validity of a the message based on the current message validator state with a user specified value override.</exception>
        public override void DeserializeLengthAndBody(MessageValidator messageValidator, long maxSerializedBodyLength)
        {
            Deserialize(messageValidator, maxSerializedBodyLength);
        }

        /// <summary>
        ///  Initializes this Date with the specified serialized body.
        /// </summary>
        /// <param name="serializedBody">The serialized body.</param>
        /// <param name="serializedBodyOffset">Offset into serializedBody to begin parsing at.</param>
        /// <param name="serializedBodyLength">Length of serializedBodyOffset that may be parsed from serializedBody.</param>
        public void DeserializeBody(byte[] serializedBody, int serializedBodyOffset, int serializedBodyLength)
        {
            // The buffer length must equal the 3-byte body exactly; shorter or longer buffers are
            // rejected.
            if (GetMaxSerializedBodyLength() != serializedBodyLength)
            {
                throw new MiddlewareException(StatusCode.StatusCodeInvalidParameter);
            }

            long result = 0;
            for (int i = 0; i < serializedBodyLength; ++i)
            {
                // The bytes are little-endian: the first byte holds the low 8 bits (day and the
                // lower month bits).
                result |= (long)((serializedBody[serializedBodyOffset + i] & 0xff) << (i * 8)); // mask in the current slice
            }
            // The fields are unpacked with their masks. For example, 2004-01-31 packs as 2004<<9 |
            // 1<<5 | 31 = 1026079.
            Set((int)(result >> YearOffset) & MaxYear, (int)(result >> MonthOffset) & MaxMonth, (int)(result) & MaxDay);
        } // DeserializeBody

        /// <summary>
        /// Initializes this Date with the specified serialized body.
        /// Length is obtained from GetMaximumSerializedBodyLength()
        /// and the buffer is checked to see if it contains at least that much data.
        /// A MiddlewareException is thrown if the buffer does not contain that much data.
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
        /// <param name="maxSerializedBodyLength">Maximum field length</param>
        internal static void ValidateSerializedLengthAndBody(MessageValidator messageValidator, long maxSerializedBodyLength)
        {
            int thisMaxSerializedBodyLength = GetMaxSerializedBodyLength();

            // A protocol-specified length must match exactly; only the undefined marker skips the
            // check.
            if (MaxSerializedBodyLengthUndefined != maxSerializedBodyLength && thisMaxSerializedBodyLength != maxSerializedBodyLength)
            {
                throw new MiddlewareException(StatusCode.StatusCodeInvalidParameter);
            }

            messageValidator.ValidateBytes(thisMaxSerializedBodyLength);
        }

        /// <summary>
        /// Initializes this Date with the specified serialized body. Helper that does the real work.
        /// </summary>
        /// <param name="messageValidator">Message validator</param>
        /// <param name="maxSerializedBodyLength">The protocol specified serialized body length or MaxSerializedBodyLengthUndefined when the field has no length specifier</param>
        public override void Deserialize(MessageValidator messageValidator, long maxSerializedBodyLength)
        {
            int thisMaxSerializedBodyLength = GetMaxSerializedBodyLength();

            if (MaxSerializedBodyLengthUndefined != maxSerializedBodyLength && thisMaxSerializedBodyLength != maxSerializedBodyLength)
            {
                throw new MiddlewareException(StatusCode.StatusCodeInvalidParameter);
            }

            // These are the same little-endian 3 bytes that Serialize writes.
            ulong result = messageValidator.ValidateUnsignedBinaryIntegral(thisMaxSerializedBodyLength, Endian.EndianLittle);

            Set((int)(result >> YearOffset) & MaxYear, (int)(result >> MonthOffset) & MaxMonth, (int)(result) & MaxDay);
        } // Deserialize
        #endregion // internal parsing methods

        /// <summary>
        /// Returns the maximum number of bytes required to represent a Date serialized body.
        /// </summary>
        /// <returns>Maximum number of bytes required to represent a Date serialized body.</returns>
        public static int GetMaxSerializedBodyLength()
        {
            return MaxSerializedBodyLength;
        }

        /// <summary>
        /// Serializes this Date.
        /// </summary>
        /// <param name="messageBuilder">Message builder.</param>
        public override void SerializeLengthAndBody(MessageBuilder messageBuilder)
        {
            Serialize(messageBuilder, MaxSerializedBodyLengthUndefined);
        }

        /// <summary>
        /// Serializes this Date.
        /// </summary>
        /// <param name="messageBuilder">Message builder.</param>
        public override void Serialize(MessageBuilder messageBuilder, long maxSerializedBodyLength)
        {
            if (!Initialized)
            {
                throw new MiddlewareException(StatusCode.StatusCodeNotInitialized);
            }

            int thisMaxSerializedBodyLength = GetMaxSerializedBodyLength();

            if (MaxSerializedBodyLengthUndefined != maxSerializedBodyLength && thisMaxSerializedBodyLength != maxSerializedBodyLength)
            {
                throw new MiddlewareException(StatusCode.StatusCodeInvalidParameter);
            }

            // The year is at most 32767 and shifted by 9, so the packed value fits in 24 bits and
            // cannot overflow an int.
            long result = (year << YearOffset) | (month << MonthOffset) | (day << DayOffset);

            messageBuilder.AppendUIntegral(result, thisMaxSerializedBodyLength, Endian.EndianLittle);

        } // Serialize

        #endregion // serialize

        #region overrides

        /// <summary>
        /// Sets this field type to the value of another field type.  Throws a MiddlewareException if the field types are incompatible.
        /// </summary>
        /// <param name="fieldType">Field type to copy.</param>
        public override void Assign(IFieldType fieldType)
        {
            // Special case: assigning self to self.
            if (ReferenceEquals(fieldType, this))
            {
                return;
            }

            // The types must match exactly, so a subclass instance is rejected as well.
            if (GetType() != fieldType.GetType())
            {
                throw new MiddlewareException(StatusCode.StatusCodeMismatch);
            }

            Date source = (Date)fieldType;

            // Copying an uninitialized source resets this object instead of leaving stale fields.
            if (source.isInitialized)
            {
                Set(source.year, source.month, source.day);
            }
            else
            {
                Reset();
            }
        }

        /// <summary>
        /// Returns the maximum number of bytes required to represent a serialized body.
        /// </summary>
        /// <returns>Serialized body length.</returns>
        public override long GetSerializedLength()
        {
            return GetSerializedBodyLength();
        }

        private long GetSerializedBodyLength()
        {
            // An uninitialized Date contributes no bytes.
            return Initialized ? GetMaxSerializedBodyLength() : 0;
        }

        /// <summary>
        /// Returns the maximum number of bytes required to represent a Date field.
        /// </summary>
        /// <returns>Maximum number of bytes required to represent a Date serialized field.</returns>
        public static int GetMaxSerializedLength()
        {
            return GetMaxSerializedBodyLength();
        }

        #endregion // overrides

        #region utilities

        /// <summary>
        /// This static method converts a Gregorian Date and returns an integer that count
        /// the number of day since January 1, 4713BC
        /// </summary>
        /// <returns>number of day since January 1, 4713BC</returns>
        public static int ConvertGregorianToJulianDate(int year, int month, int day)
        {
            // integer division truncates the results, which is what we want
            return (1461 * (year + 4800 + (month - 14) / MonthsPerYear)) / 4 +
                367 * (month - 2 - MonthsPerYear * ((month - 14) / MonthsPerYear)) / MonthsPerYear -
                3 * ((year + 4900 + (month - 14) / MonthsPerYear) / 100) / 4 +
                day - 32075;
        }

        /// <summary>
        /// Returns the DateTime object for this object, milliseconds will be zero.
        /// </summary>
        /// <returns>A DateTime whose time is midnight on this Date.</returns>
        public global::System.DateTime GetSystemDateTime()
        {
            if (!Initialized)
            {
                throw new MiddlewareException(StatusCode.StatusCodeNotInitialized);
            }

            // System.DateTime accepts only years 1..9999, so a valid Date with year 0 or above
            // 9999 throws here.
            global::System.DateTime localDate = new global::System.DateTime(Year, Month, Day);
            return localDate;
        }

        /// <summary>
        /// Creates a date using the current culture locale.
        /// </summary>
        /// <returns>A date for today.</returns>
        public static Date CreateLocalDate()
        {
            global::System.DateTime dateTime = global::System.DateTime.Now;
            // The result of AddMilliseconds is discarded, so dateTime keeps its milliseconds;
            // these do not matter here because only the date part is used.
            dateTime.AddMilliseconds(-dateTime.Millisecond);
            return new Date(dateTime);
        }

        /// <summary>
        /// Add a specified amount of Days to this Date stored in the variable days.
        /// </summary>
        /// <param name="days">A Days object</param>
        public void Add(Days days)
        {
            if (!Initialized)
            {
                throw new MiddlewareException(StatusCode.StatusCodeNotInitialized);
            }

            if (0 != days.Value)
            {
                // The day number is held in a long so that the overflow checks below cannot
                // themselves overflow.
                long totalDays = ConvertGregorianToJulianDate(year, month, day);
                // The sum must stay within 0..int.MaxValue before the narrowing cast. Set then
                // applies the year 0..32767 limit.
                if ((days.Value > 0 && days.Value > (int.MaxValue - totalDays)) ||
                    (days.Value < 0 && -days.Value > totalDays))
                {
                    throw new MiddlewareException(StatusCode.StatusCodeInvalidParameter);
                }
                totalDays += days.Value;
                Set((int)totalDays);
            }
        } // Add

        /// <summary>
        /// Subtract a Days from this Date stored in the variable days format.
        /// </summary>
        /// <param name="days">A Days object</param>
        public void Subtract(Days days)
        {
            if (!Initialized)
            {
                throw new MiddlewareException(StatusCode.StatusCodeNotInitialized);
            }
            if (0 != days.Value)
            {
                long totalDays = ConvertGregorianToJulianDate(year, month, day);
                // The signs are mirrored from Add: subtracting a positive amount must not go below
                // day 0, and subtracting a negative amount must not exceed int.MaxValue.
                if ((days.Value > 0 && days.Value > totalDays) ||
                    (days.Value < 0 && -days.Value > (int.MaxValue - totalDays)))
                {
                    throw new MiddlewareException(StatusCode.StatusCodeInvalidParameter);
                }
                totalDays -= days.Value;
                Set((int)totalDays);
            }
        } // Subtract
        #endregion // utilities
    } // Date
} // namespace BriroVio.Middleware.FieldTypes
