using System;
using BriroVio.Middleware.BrivaTec;
using BriroVio.Middleware.Misc;

namespace BriroVio.Middleware.FieldTypes
{
    /// <summary>
    /// This object is a complex FieldType with both a numerator and a denominator.
    /// It is generally useful for accurate representations of instrument prices using
    /// fractions (as opposed to approximated doubles or floats) and/or
    /// to represent inverse ratios such as P/E, Open Interest, Volume, etc.
    /// </summary> 
    public class Rational : BaseFieldType, IComparable<Rational>, IComparable, IEquatable<Rational>
	{
		public const FieldTypeEnum FieldType = FieldTypeEnum.FieldTypeRational;

		// constants for bounds checking
        private const long MinNumerator = long.MinValue;
        private const long MaxNumerator = 0x7FFFFFFFFFFFFFFFL;

		// internal member variables
        private long numerator;
        private Denominator denominator;

		/// <summary>
		/// Gets the fieldtype's type.
		/// </summary>
		public override FieldTypeEnum Type { get { return FieldType; } }

		/// <summary>
		/// Gets the fieldtype's numerator.
		/// </summary>
        public long Numerator {
            get {
                if (Initialized == false) {
                    throw new MiddlewareException(StatusCode.StatusCodeNotInitialized);
                }
                return numerator;
            }
        }

		/// <summary>
		/// Gets/Sets the fieldtype's denominator.
		/// </summary> 
        public Denominator Denominator {
            set {
                if (Initialized == false) {
                    throw new MiddlewareException(StatusCode.StatusCodeNotInitialized);
                }
                if (IsValidDenominator(value) == false) {
                    throw new MiddlewareException(StatusCode.StatusCodeNotInitialized);
                }
                
                // scale current numerator to the new denominator
                long newNumerator = numerator;
                // The value is rescaled to the new denominator rather than reinterpreted. For
                // example, 3 at one decimal place (0.3) becomes 300 at three decimal places. An
                // overflow leaves both fields unchanged.
                if (ScaleNumerator(ref newNumerator, denominator, value) == false) {
                    throw new MiddlewareException(StatusCode.StatusCodeOutOfRange);
                }
                numerator = newNumerator;
                denominator = value;
            }
            
            get {
                if (Initialized == false) {
                    throw new MiddlewareException(StatusCode.StatusCodeNotInitialized);
                }
                return denominator;
            }
        }

		/// <summary>
		/// Returns the numerator of this object proportional to the specified denominator.
        /// Raises StatusCodeNotInitialized when the Rational is not initialized.
        /// Raises StatusCodeOutOfRange if the proportional numerator would overflow.
		/// </summary>
		/// <param name="denominator">The denominator to proportion the numerator to.</param>
        public long GetNumerator(Denominator denominator) {
            if (Initialized == false) {
                throw new MiddlewareException(StatusCode.StatusCodeNotInitialized);
            }
            long retNumerator = numerator;
            if (ScaleNumerator(ref retNumerator, this.denominator, denominator) == false) {
                throw new MiddlewareException(StatusCode.StatusCodeOutOfRange);
            }
            return retNumerator;
        }

        #region ICTOR's
		/// <summary>
		/// Default constructor.
		/// </summary>
        public Rational() { }

		/// <summary>
		/// Constructs a object using another field type.
		/// </summary> 
        public Rational(IFieldType fieldType) : this() {
            Assign(fieldType);
         }

		/// <summary>
		/// Constructs a object with a specified numerator. The denominator defaults to whole.
		/// </summary> 
        public Rational(long numerator) : this() {
            Set(numerator, Denominator.DenominatorWhole);
        }

		/// <summary>
		/// Constructs a object with a specified numerator and denominator.
		/// </summary> 
        public Rational(long numerator, Denominator denominator) : this() {
            Set(numerator, denominator);
        }
        #endregion

        #region Equality Members

        /// <summary>
        /// Returns a hash code for this Rational. Only the whole part of the value is considered.
        /// </summary>
        public override int GetHashCode() {
            if (!Initialized || Denominator.DenominatorUndefined == denominator || Denominator.DenominatorCabinet == denominator) {
                return 0;
            }
            DenominatorType dt = denominatorTypeList[(int)denominator];
            long whole = numerator;
            if (dt.IsMultiplier()) {
                return MultiplyNumerator(ref whole, dt.Multiplier) ? whole.GetHashCode() : 0;
            }
            return (whole / dt.Divisor).GetHashCode();
        }

        /// <summary>
        /// Returns a Boolean that indicates whether the specified object is equal to the current Rational.
        /// Raises StatusCodeNotInitialized when either Rational is not initialized. 
        /// </summary>
        /// <param name="o">The object to compare for equality.</param>
        /// <returns>true if the objects are equal; otherwise, false.</returns>
        /// <exception cref="MiddlewareException">Thrown if either Rational is not initialized or values cannot be properly normalized for comparison..</exception>
        public override bool Equals(object o) {
            if (o == null) {
                return false;
            }
            if (o.GetType() != this.GetType()) {
                return false;
            }
            return CompareTo((Rational) o) == 0;
        }

        /// <summary>
        ///  Returns a Boolean that indicates whether the specified Rational is equal to the current Rational.
        /// Raises StatusCodeNotInitialized when either Rational is not initialized. 
        /// </summary>
        /// <param name="other">The Rational to compare for equality.</param>
        /// <returns>true if the objects are equal; otherwise, false.</returns>
        /// <exception cref="MiddlewareException">Thrown if either Rational is not initialized or values cannot be properly normalized for comparison..</exception>
        public bool Equals( Rational other ) {
            if (Object.ReferenceEquals(other, null)) {
                return false;
            }
            return CompareTo(other) == 0;
        }
        #endregion

        #region Equality Operators

        /// <summary>
        /// Indicates whether the values of two specified Rational objects are equal.
        /// Raises StatusCodeNotInitialized when either Rational is not initialized. 
        /// </summary>
        /// <exception cref="MiddlewareException">Thrown if either Rational is not initialized or values cannot be properly normalized for comparison..</exception>
        public static bool operator == (Rational lhs, Rational rhs) {

            // test for reference equality
            if (Object.ReferenceEquals(lhs, null) && Object.ReferenceEquals(rhs, null)) {
                return true;
            }

            // test for value type equality
            if (Object.ReferenceEquals(lhs, null)) {
                return false;
            }

            // this will test for type safety
            return lhs.Equals(rhs);
        }

        /// <summary>
        /// Indicates whether the values of two specified Rational objects are not equal.
        /// Raises StatusCodeNotInitialized when either Rational is not initialized. 
        /// </summary>
        /// <exception cref="MiddlewareException">Thrown if either Rational is not initialized or values cannot be properly normalized for comparison..</exception>
        public static bool operator != (Rational lhs, Rational rhs) {
            return !(lhs == rhs);
        }

        #endregion

        /// <summary>
        /// Returns a string representation of the Rational.
        /// Invalid  values are represented: "[NotInitialized]", "[UndefinedValue]", "[CabinetValue]"
        /// Multipliers are represented by: "Numerator*10^POWER".
        /// Decimals are represented by: "[-]whole.fraction".
        /// Binary fractions are represented by: "[-][whole ]numerator/divisor".
        /// </summary>
        public override string ToString() {
            if (Initialized == false) {
                return "[NotInitialized]";
            }
            if (Denominator.DenominatorUndefined == denominator) {
                return "[UndefinedValue]";
            }
            if (Denominator.DenominatorCabinet == denominator) {
                return "[CabinetValue]";
            }
            if (sbHelper == null) {
                sbHelper = new global::System.Text.StringBuilder();
            }
            sbHelper.Length = 0;
            if (denominator == 0) {
                sbHelper.Append(numerator);
            } else {
                // Value 0 is handled above, so this indexes only non-whole rows.
                DenominatorType dt = denominatorTypeList[(int)denominator];
                if (dt.IsMultiplier()) {
                    // Binary Multiplier Type
                    sbHelper.Append(numerator);
                    sbHelper.Append("*10^");
                    sbHelper.Append(dt.MultiplierPower);

                } else if (dt.IsDivisorDecimal()) {

                    // Decimal Divisor Type
                    if (numerator < 0) {
                        sbHelper.Append("-");
                    }
                    // For example, -1234 at two decimal places prints "-12.34". The fraction is
                    // left-padded with zeros, so 5 at three decimal places prints "0.005".
                    long decNumerator = GetAbsoluteValue(numerator);
                    long decDivisor = dt.Divisor;
                    sbHelper.Append(decNumerator / decDivisor);
                    sbHelper.Append(".");
                    long decRemainder = decNumerator % decDivisor;
                    string decPlacesStr = decRemainder + "";
                    int decPlacesPadding = (dt.DecimalPlaces - decPlacesStr.Length);
                    for (int i = 0; i < decPlacesPadding; i++) {
                        sbHelper.Append("0");
                    }
                    sbHelper.Append(decPlacesStr);

                } else {
                    // Binary Divisor Type
                    if (numerator < 0) {
                        sbHelper.Append("-");
                    }
                    // For example, 9/4 prints "2 1/4". A zero whole part is omitted, so 1/4 prints
                    // "1/4" and 8/4 prints "2 0/4".
                    long flrNumerator = GetAbsoluteValue(numerator);
                    long flrDivisor = dt.Divisor;
                    if (0 != flrNumerator / flrDivisor) {
                        sbHelper.Append(flrNumerator / flrDivisor);
                        sbHelper.Append(" ");
                    }
                    sbHelper.Append(flrNumerator % flrDivisor);
                    sbHelper.Append("/");
                    sbHelper.Append(flrDivisor);
                }
            }
            return sbHelper.ToString();
        }

        /// <summary>
        /// Sets the value of the fieldtype by assigning a whole number (and defaults the denominator to whole).
        /// </summary>
        /// <param name="whole">The value to assign to the fieldtype.</param>
        public void Set(long whole) {
            Set(whole, Denominator.DenominatorWhole);
        }

        /// <summary>
        /// Sets the value of the fieldtype by assigning both a numerator and a denominator.
        /// </summary>
        /// <param name="numerator">The fieldtype's numerator.</param>
        /// <param name="denominator">The fieldtype's denominator.</param>
        public void Set(long numerator, Denominator denominator) {
            if (IsValidNumerator(numerator) == false || IsValidDenominator(denominator) == false) {
                throw new MiddlewareException(StatusCode.StatusCodeInvalidParameter);
            }
            // Undefined and cabinet values always carry a zero numerator. Serialize and
            // Deserialize rely on this.
            this.numerator = (Denominator.DenominatorUndefined == denominator || Denominator.DenominatorCabinet == denominator) ? 0 : numerator ;
            this.denominator = denominator;
            isInitialized = true;
        }

        /// <summary>
        /// Validates the numerator value is with acceptable limits of the numerator data type.
        /// </summary>
        /// <param name="numerator">The numerator.</param>
        /// <returns>true if the value is within acceptable limits; otherwise, false.</returns>
        public static bool IsValidNumerator( long numerator ) {
            return (numerator >= MinNumerator);
        }

        /// <summary>
        /// Validates the denominator value is with acceptable limits of the denominator data type.
        /// </summary>
        /// <param name="denominator">The denominator.</param>
        /// <returns>true if the value is within acceptable limits; otherwise, false.</returns>
        public static bool IsValidDenominator( Denominator denominator ) {
            // There are 30 table rows, so any enum value from 30 upward would index past the
            // table.
            return (int) denominator < 30;
        }

        /// <summary>
        /// This maps a table index back to its enum value. Slots with no matching enum value stay
        /// at the default value of zero.
        /// </summary>
        static Denominator[] cahedDenominator = InitCachedDenominator();
        static Denominator[] InitCachedDenominator() {
            Denominator[] retDenominators = new Denominator[30];
            Denominator[] values = EnumHelper.GetValues<Denominator>();
            foreach( Denominator cacheDenominator in values ) {
                if (((int) cacheDenominator) < retDenominators.Length ) {
                    retDenominators[(int) cacheDenominator] = cacheDenominator;
                }
            }
            return retDenominators;
        }

        static DenominatorType[] denominatorTypeList = InitCachedDenominatorType();
        static DenominatorType[] InitCachedDenominatorType() {
            // Rows are indexed by the integer value of Denominator, so this order must match the
            // enum. The columns are divisor, multiplier, decimal places, divisor digits and
            // multiplier power. A row is a divisor type when its divisor is non-zero, and a
            // multiplier type when its multiplier is non-zero.
            return new DenominatorType[]
                   {
/* Whole             */   new DenominatorType(         1L,          1L, 0, 0, 0),
/* Decimal Places    */   new DenominatorType(        10L,          0L, 1, 1, 0),
/*                   */   new DenominatorType(       100L,          0L, 2, 2, 0),
/*                   */   new DenominatorType(      1000L,          0L, 3, 3, 0),
/*                   */   new DenominatorType(     10000L,          0L, 4, 4, 0),
/*                   */   new DenominatorType(    100000L,          0L, 5, 5, 0),
/*                   */   new DenominatorType(   1000000L,          0L, 6, 6, 0),
/*                   */   new DenominatorType(  10000000L,          0L, 7, 7, 0),
/*                   */   new DenominatorType( 100000000L,          0L, 8, 8, 0),
/*                   */   new DenominatorType(1000000000L,          0L, 9, 9, 0),
/* Multipliers       */   new DenominatorType(         0L,         10L, 0, 0, 1),
/*                   */   new DenominatorType(         0L,        100L, 0, 0, 2),
/*                   */   new DenominatorType(         0L,       1000L, 0, 0, 3),
/*                   */   new DenominatorType(         0L,      10000L, 0, 0, 4),
/*                   */   new DenominatorType(         0L,     100000L, 0, 0, 5),
/*                   */   new DenominatorType(         0L,    1000000L, 0, 0, 6),
/*                   */   new DenominatorType(         0L,   10000000L, 0, 0, 7),
/*                   */   new DenominatorType(         0L,  100000000L, 0, 0, 8),
/*                   */   new DenominatorType(         0L, 1000000000L, 0, 0, 9),
/* Binary Fractions  */   new DenominatorType(         2L,          0L, 1, 1, 0),
/*                   */   new DenominatorType(         4L,          0L, 2, 1, 0),
/*                   */   new DenominatorType(         8L,          0L, 3, 1, 0),
/*                   */   new DenominatorType(        16L,          0L, 4, 2, 0),
/*                   */   new DenominatorType(        32L,          0L, 5, 2, 0),
/*                   */   new DenominatorType(        64L,          0L, 6, 2, 0),
/*                   */   new DenominatorType(       128L,          0L, 7, 3, 0),
/*                   */   new DenominatorType(       256L,          0L, 8, 3, 0),
/*                   */   new DenominatorType(       512L,          0L, 9, 3, 0),
/* Undefined         */   new DenominatorType(         1L,          0L, 0, 0, 0),
/* Cabinet           */   new DenominatorType(         0L,          0L, 0, 0, 0)
                   };
        }

        private class DenominatorType
        {
            long divisor;
            long multiplier;
            int nDecimalPlaces;
            int nDivisorDigits;
            int multiplierPower;
            public DenominatorType(
                long divisor,
                long multiplier,
                int nDecimalPlaces,
                int nDivisorDigits,
                int multiplierPower) {
                this.divisor = divisor;
                this.multiplier = multiplier;
                this.nDecimalPlaces = nDecimalPlaces;
                this.nDivisorDigits = nDivisorDigits;
                this.multiplierPower = multiplierPower;
            }

            internal long Divisor {
                get { return divisor; }
            }

            internal long Multiplier {
                get { return multiplier; }
            }

            internal int DecimalPlaces {
                get { return nDecimalPlaces; }
            }

            internal int DivisorDigits {
                get { return nDivisorDigits; }
            }

            internal int MultiplierPower {
                get { return multiplierPower; }
            }

            internal bool IsDivisor() {
                return divisor != 0;
            }

            internal bool IsDivisorBinary() {
                // A binary divisor is any non-zero divisor that is not a multiple of ten, so 2
                // through 512 count as binary. The whole row with divisor 1 also counts as binary.
                return IsDivisor() && (0 != divisor % 10);
            }

            internal bool IsDivisorDecimal() {
                return IsDivisor() && (0 == divisor % 10);
            }

            internal bool IsMultiplier() {
                return 0 != multiplier;
            }
        }

        /// <summary>
        /// Implements IComparable
        /// </summary>
        /// <param name="rhs"> The Rational to Compare to.</param>
        /// <returns>
        /// Less than zero When this instance is less than rhs.
        /// Zero When this instance is equal to rhs.
        /// Greater than zero When this instance is greater than rhs.
        /// </returns>
        public int CompareTo(Rational rhs) {
            // handle uninitialized values
            int retCode = 0;
            // Uninitialized values compare equal to each other and below any initialized value.
            // The check runs before any numerator or denominator is read.
            if (!Initialized) {
                // uninitialized values are not equal
                // uninitialized values are less than initialized values
                retCode = !rhs.Initialized ? 0 : -1;
                return retCode;
            }
            if (!rhs.Initialized) {
                // initialized values are greater than uninitialized values 
                retCode = 1;
                return retCode;
            }

            // handle denominator mismatches as special cases
            Denominator lhsDenominator = this.denominator;
            Denominator rhsDenominator = rhs.denominator;
            // Undefined sorts below every defined value and equals only another undefined value.
            if (Denominator.DenominatorUndefined == lhsDenominator) {
                retCode = Denominator.DenominatorUndefined == rhsDenominator ? 0 : -1;
                return retCode;
            }
            if (Denominator.DenominatorUndefined == rhsDenominator) {
                retCode = 1;
                return retCode;
            }
            if (Denominator.DenominatorCabinet == lhsDenominator) {
                // Opposite Cabinet Denominator Values are also Equal if both are Positive or Negative
                retCode = Denominator.DenominatorCabinet == rhsDenominator ? 0 : (rhs.numerator > 0) ? -1 : 1;
                return retCode;
            }
            if (Denominator.DenominatorCabinet == rhsDenominator) {
                // Opposite Cabinet Denominator Values are also Equal if both are Positive or Negative
                retCode = (numerator > 0) ? 1 : -1;
                return retCode;
            }

            // Since all alternate denomination values have been checked for, use a normalized base to compare values.

            long lhsNumerator = 0;
            long lhsDivisor = 0;
            GetNumeratorAndDivisor(ref lhsNumerator, ref lhsDivisor);

            long rhsNumerator = 0;
            long rhsDivisor = 0;
            rhs.GetNumeratorAndDivisor(ref rhsNumerator, ref rhsDivisor);

            // C# integer division truncates toward zero, so -7/2 gives a whole part of -3 and a
            // remainder of -1. Both sides are split the same way, so equal whole parts leave the
            // signed remainders directly comparable.
            long lhsWhole = lhsNumerator / lhsDivisor;  // floor toward negative infinity
            long rhsWhole = rhsNumerator / rhsDivisor;  // floor toward negative infinity
            if (lhsWhole != rhsWhole) {
                retCode = (lhsWhole > rhsWhole) ? 1 : -1;   // native code returns 1 or -1 otherwise only 0 for equality
            } else {
                long lhsRemainder = lhsNumerator % lhsDivisor;   // proportion toward negative infinity
                long rhsRemainder = rhsNumerator % rhsDivisor;   // proportion toward negative infinity

                if (lhsDenominator != rhsDenominator) {
                    // normalise the remainder fractions
                    long highestCommonFactor = GetHighestCommonFactor(GetAbsoluteValue(lhsRemainder), GetAbsoluteValue(rhsRemainder));
                    lhsRemainder = lhsRemainder / highestCommonFactor;
                    rhsRemainder = rhsRemainder / highestCommonFactor;
                    long lowestCommonDivisor;

                    try {
                        lowestCommonDivisor = GetLowestCommonDivisor(lhsDivisor, rhsDivisor);

                    } catch (MiddlewareException me) {
                        // rhsRemainder is already normalised, so MiddlewareException can only be
                        // DenominatorUndefined, DenominatorCabinet, or Out of bounds
                        // remainder for LHS is < 1, and rhsDivisor < MaxNumerator, so Out of bounds can not be possible
                        // => lowestCommonDivisor must be for denominatorUndefined or Cabinet
                        // => DenominatorUndefined or Cabinet (rhsRemainder after normalisation >= 1) otherwise rhs whole value is same as lhs and the code much earlier up in function.
                        LoggerHelper.TraceError(me.ToString());
                        return 1;
                    }

                    // Each remainder is scaled to the lowest common divisor. For example, 1/4
                    // against 3/10 uses a common divisor of 20, giving 5 against 6.
                    if (!MultiplyNumerator(ref lhsRemainder, lowestCommonDivisor / lhsDivisor)) {
                        LoggerHelper.TraceError("failed to call MultiplyNumerator");
                        return 1;
                    }
                    if (!MultiplyNumerator(ref rhsRemainder, lowestCommonDivisor / rhsDivisor)) {
                        LoggerHelper.TraceError("failed to call MultiplyNumerator");
                        return 1;
                    }
                }
                // Only 1, 0 or -1 are returned, matching the whole-part branch.
                retCode = (lhsRemainder == rhsRemainder) ? 0 : ((lhsRemainder > rhsRemainder) ? 1 : -1);
            }
            return retCode;
        }

        /// <summary>
        /// IComparable
        /// </summary>
        public int CompareTo(object obj) {
            return CompareTo((Rational)obj);
        }

        /// <summary>
        /// Returns the highest common factor of two values using Euclid's algorithm
        /// (refer to http://en.wikipedia.org/wiki/Euclid's_algorithm for more information).
        /// </summary>
        /// <param name="firstValue">The first value.</param>
        /// <param name="secondValue">The second value.</param>
        /// <returns>The highest common factor of firstValue and secondValue.</returns>
        public static long GetHighestCommonFactor(long firstValue, long secondValue) {
            long retResult = 0;
            long remainder = 0;
            // Euclid's algorithm on non-negative inputs. For example, HCF(12, 18) gives 18 % 12 =
            // 6, then 12 % 6 = 0, so the result is 6.
            long larger = Math.Max(firstValue, secondValue);
            // Clamping the smaller value to at least 1 makes HCF(0, x) return 1 instead of
            // dividing by zero. Callers can always divide by the result.
            long smaller = Math.Max(1, Math.Min(firstValue, secondValue));
            while (0 != (remainder = larger % smaller)) {
                larger = smaller;
                smaller = remainder;
            }
            retResult = smaller;
            return retResult;
        }

        /// <summary>
        /// Returns the lowest common multiple of two divisors.
        /// Raises StatusCodeOutOfRange if the result would overflow.
        /// </summary>
        public long GetLowestCommonDivisor(long firstValue, long secondValue) {
            long highestCommonFactor = GetHighestCommonFactor(firstValue, secondValue);
            // The overflow test is done before multiplying. For example, LCM(8, 10) is (8 / 2) *
            // 10 = 40.
            if ((firstValue / highestCommonFactor) > MaxNumerator / secondValue) {
                throw new MiddlewareException(StatusCode.StatusCodeOutOfRange);
            }
            long retResult = (firstValue / highestCommonFactor) * secondValue;
            return retResult;
        }

		/// <summary>
		/// Determines the Serialized Length of the body, and ensures the length is not greater than messageLength.
        /// Staging method to ensure MaxSerializedBodyLengthUndefined value is used by default.
		/// </summary>
		/// <param name="messageValidator">The message validator.</param>
		/// <param name="serializedBodyOffset">The offset of the serialized body.</param>
		/// <param name="serializedBodyLength">The length of the serialized body.</param>
        public static void ValidateSerializedLengthAndBody(MessageValidator messageValidator, ref int serializedBodyOffset, ref int serializedBodyLength) {
            // store the initial offset for later.
            int initialoffset = messageValidator.Offset;
            serializedBodyOffset = initialoffset;
            // The call consumes the header byte and the body. The length is taken from how far the
            // offset moved.
            ValidateSerializedLengthAndBody(messageValidator, MaxSerializedBodyLengthUndefined);  // sets messageValidator.Offset
            serializedBodyLength = messageValidator.Offset - initialoffset;
        }

        /// <seealso cref="IFieldType.FromString"/>
        /// Rational.FromString is a bit unusual because the OpenAPI message format caters for - 
        /// both fractions of denominator 1/2 to 1/512 and decimals or both up to a precision of 9.
        /// [Repo].1.0.1.x.[UFLIndex]=[IllegalState]
        /// [Repo].1.0.5.x.[UFLIndex]=[NonNum]
        /// [Repo].1.0.5.x.[UFLIndex]=[Invalid]
        /// [Repo].1.0.3.x.[UFLIndex]=0
        /// [Repo].1.0.3.x.[UFLIndex]=-0
        /// [Repo].1.0.6.x.[UFLIndex]=-0123
        /// [Repo].1.0.6.x.[UFLIndex]=-012/3
        /// [Repo].1.0.6.x.[UFLIndex]=-1/0x3053
        /// [Repo].1.0.6.x.[UFLIndex]=-1/3.55
        /// [Repo].1.0.6.x.[UFLIndex]=-pp
        /// [Repo].1.0.4.x.[UFLIndex]=-95/4
        /// [Repo].1.0.4.x.[UFLIndex]=5 0/2
        /// [Repo].1.0.4.x.[UFLIndex]=-100 1/4
        /// [Repo].1.0.4.x.[UFLIndex]=33.5
        /// [Repo].1.0.4.x.[UFLIndex]=1.999999999
        /// [Repo].1.0.4.x.[UFLIndex]=-1.00
        /// [Repo].1.0.4.x.[UFLIndex]=1/8
        /// [Repo].1.0.4.x.[UFLIndex]=4535878 2313216/4194304
        /// [Repo].1.0.4.x.[UFLIndex]=45358782313216/4194304
        /// [Repo].1.0.4.x.[UFLIndex]=100*10^7
        /// [Repo].1.0.4.x.[UFLIndex]=-345*10^12
        /// [Repo].1.0.7.x.[UFLIndex]=9223372036854775807
        /// [Repo].1.0.7.x.[UFLIndex]=-9223372036854775808
        /// [Repo].1.0.5.x.[UFLIndex]=9223372036854775808
        /// [Repo].1.0.5.x.[UFLIndex]=9223372036854775808
        /// [Repo].1.0.5.x.[UFLIndex]=9223372036854775807 1/4
        /// [Repo].1.0.5.x.[UFLIndex]=-9223372036854775809
        /// [Repo].1.0.5.x.[UFLIndex]=-9223372036854775809
        /// </seealso>
        public override void FromString(MessageValidator messageValidator) {
            // This is Different to Other Numeric Types because it allows mixed fraction format:
            // String definition for the native API String representation can be :
            // value::= [sign][digits][" "][digits["."[digits]]|[digits]"/"[digits]|[digits]"*10^"[digits]]
            // Where sign is +,- and digits is a decimal number.
            // e.g.  123                = 123/1
            //       123.456            = 123456/1000
            //       123 456/1000       = 123456/1000
            //       -123456/1000       = -123456/1000
            //       123 1/2            = 247/2
            //       124*10^8           = 124*10^8
            // The value without sign prefixes must be less than 9,223372036854775807 (max signed value + 1)
            // Otherwise StatusCodeOutOfRange is raised
            // All delimiters are optional.  If absent the implied value is zero.

            if (messageValidator.IsEndOfMessage()) {
                throw new MiddlewareException(StatusCode.StatusCodeInvalidLength);
            }
            int signedDigits10 = ConvertedNumericType.SignedLong.Digits10;
            int unsignedDigits10 = ConvertedNumericType.UnsignedLong.Digits10;
            bool isNegative = false;

            // Note there are only 3 values which can exceed the 2,147,483,648 limit of a signed int:
            // numeratorValue, decimalPlaceCount, decimant Value.  The sign flag should be able to have
            // extra room to buffer the remaining cast from unsigned long to signed int when setting value.
            long numeratorValue = 0;
            long decimantValue = 0;
            long decimantCount = 0;
            long multiplierValue = 1;
            long multiplierCount = 0;
            long multiplierCountPower = 0;
            bool isDecimal = false;
            bool isSlash = false;
            bool isSpace = false;
            bool isMultiplier = false;
            char ch;
            Denominator deriveddenominator;

            while (!messageValidator.IsEndOfMessage()) {
                ch = (char)messageValidator.ValidateByteCopy();
                switch (ch) {
                    case '+':
                    case '-':
                        // Sign Prefix Check also eliminates possibility of DenominatorUndefined=-0
                        if (messageValidator.Offset > 1) {
                            throw new MiddlewareException(StatusCode.StatusCodeInvalidFormat);
                        }
                        if (ch == '-') {
                            isNegative = true;
                        }
                        break;
                    case ' ':
                        if (isSpace || isDecimal || isSlash) {
                            throw new MiddlewareException(StatusCode.StatusCodeInvalidFormat);
                        }
                        isSpace = true;
                        break;                        
                    case '.':
                        if (isSpace || isDecimal || isSlash) {
                            throw new MiddlewareException(StatusCode.StatusCodeInvalidFormat);
                        }
                        isDecimal = true;
                        break;
                    case '/':
                        if (isDecimal || isSlash) {
                            throw new MiddlewareException(StatusCode.StatusCodeInvalidFormat);
                        }
                        isSlash = true;
                        break;
                    case '*':
                        if (isSpace || isDecimal || isSlash) {
                            throw new MiddlewareException(StatusCode.StatusCodeInvalidFormat);
                        }
                        isMultiplier = true;
                        // A multiplier must be spelled exactly as "*10^" followed by the decimal
                        // power. Nothing may follow the power.
                        messageValidator.ValidateBytes(1, 0x31, 0x31);  // == "1"
                        messageValidator.ValidateBytes(1, 0x30, 0x30);  // == "0"
                        messageValidator.ValidateBytes(1, 0x5e, 0x5e);  // == "^"
                        multiplierCountPower = (long)messageValidator.ValidateUnsignedAsciiIntegral(1);
                        // the power must be the last part of the value
                        if (!messageValidator.IsEndOfMessage()) {
                            throw new MiddlewareException(StatusCode.StatusCodeInvalidLength);
                        }
                        break;
                    default:
                        if (ch < '0' || ch > '9') {
                            throw new MiddlewareException(StatusCode.StatusCodeInvalidFormat);
                        }
                        ch -= '0';
                        if (isSlash) {
                            // check for overflow
                            // lhs = denominatorValue
                            // rhs = Last digit for unsigned value type
                            if (multiplierCount >= unsignedDigits10 && multiplierValue > (long)(unchecked((ulong)(-1L - ch)) / 10UL)) {
                                throw new MiddlewareException(StatusCode.StatusCodeOutOfRange);
                            }
                            // safe to cast ch as it has been type checked
                            multiplierValue = (0 != multiplierCount++) ? 10 * multiplierValue + ch : ch;
                        } else if (isSpace) {
                            // check for overflow
                            // lhs = fraction numerator
                            // rhs = Last digit for signed value type of 9,223,372,036,854,775,808
                            if (decimantCount++ >= signedDigits10 && decimantValue > ((MaxNumerator - ch)/10L)) {
                                throw new MiddlewareException(StatusCode.StatusCodeOutOfRange);
                            }
                            decimantValue = 10 * decimantValue + ch;
                            
                        } else {
                            // check for overflow
                            // lhs = numerator
                            // rhs = Last digit for signed value type of 9,223,372,036,854,775,808
                            if (messageValidator.Offset > signedDigits10 
                                && numeratorValue > ((MaxNumerator - ch)/10L)) {
                                throw new MiddlewareException(StatusCode.StatusCodeOutOfRange);
                            }
                            numeratorValue = 10 * numeratorValue + ch;
                            if (isDecimal) {
                                // check for overflow
                                // lhs = multiplier
                                // rhs = Highest multiplier termed as 1,844,674,407,370,955,161
                                if (multiplierValue > 1844674407370955161L) {
                                    throw new MiddlewareException(StatusCode.StatusCodeOutOfRange);
                                }
                                multiplierValue *= 10;
                            }
                        }
                        break;
                }
            }

            // A space needs fraction digits, a '.' needs at least one decimal digit, and a '/'
            // needs divisor digits. Otherwise the text is rejected.
            if ((isSpace && 0 == decimantCount) || (isDecimal && 1 == multiplierValue) || (isSlash && 0 == multiplierCount)) {
                throw new MiddlewareException(StatusCode.StatusCodeInvalidFormat);
            }

            // add fraction to the integral
            if (isSpace) {
                // check for overflow
                // lhs = numerator
                // rhs = Last digit of significance for signed value type of 9,223,372,036,854,775,808
                if (numeratorValue > ((MaxNumerator - decimantValue) / multiplierValue)) {
                    throw new MiddlewareException(StatusCode.StatusCodeOutOfRange);
                }
                numeratorValue = numeratorValue * multiplierValue + decimantValue;
            }
            if (isNegative) {
                numeratorValue *= -1;
            }
            
            // raises StatusCodeInvalidParameter on failure
            if (!isMultiplier) {
                // Only divisors present in the table are accepted. For example, "1/3" fails
                // because no row has divisor 3, and more than nine decimal digits fail as well.
                deriveddenominator = GetDenominatorByDivisor(multiplierValue);
            } else {
                deriveddenominator = GetDenominatorByMultiplierPower(multiplierCountPower);
            }

            // Set validates the values once more and forces a zero numerator for undefined and
            // cabinet denominators.
            Set(numeratorValue, deriveddenominator); // slow byt safer setter.
        }

        /// <summary>
        /// Gets the denominator for a multiplier
        /// </summary>
        /// <param name="multiplierPower"> multiplier.</param>
        /// <returns> Datatype Denominator.</returns>
        /// <exception cref="MiddlewareException">Raises StatusCodeInvalidParameter when no denominator has the multiplier power.</exception>
        private Denominator GetDenominatorByMultiplierPower(long multiplierPower) {
            for (int denominatorIndex = 0; denominatorIndex < cahedDenominator.Length; denominatorIndex++) {
                DenominatorType dt = denominatorTypeList[denominatorIndex];
                // multiplier is special case, you can't use GetMultiplierByDenominator as multiple denominators can share a multiplier such as
                // Denominator/Whole/Hundreths/Thousandths or AmericanEightths/AmericanSixteenths
                // There should be a helper for Denominator(string) and Denominator(int) but type casting doesn't work and no want to use InvalidCast
                if (dt.IsMultiplier() && dt.MultiplierPower == multiplierPower) {
                    return cahedDenominator[denominatorIndex];
                }
            }
            throw new MiddlewareException(StatusCode.StatusCodeInvalidParameter);
        }

        private Denominator GetDenominatorByDivisor(long divisor) {
            if (0 == divisor ) {
                throw new MiddlewareException(StatusCode.StatusCodeInvalidParameter);
            }
            for (int denominatorIndex = 0; denominatorIndex < cahedDenominator.Length; denominatorIndex++) {
                DenominatorType dt = denominatorTypeList[denominatorIndex];
                // multiplier is special case, you can't use GetMultiplierByDenominator as multiple denominators can share a multiplier such as
                // Denominator/Whole/Hundreths/Thousandths or AmericanEightths/AmericanSixteenths
                // There should be a helper for Denominator(string) and Denominator(int) but type casting doesn't work and no want to use InvalidCast
                if (dt.IsDivisor() && dt.Divisor == divisor) {
                    return cahedDenominator[denominatorIndex];
                }
            }
            throw new MiddlewareException(StatusCode.StatusCodeInvalidParameter);
        }

        /// <seealso cref="IFieldType.FromString"/>
        /// <returns> Empty String.</returns>
        public override string GetFromStringFormat() {
            return "";
        }

		/// <summary>
		/// Deserializes and consumes the length and body from the wire.
		/// </summary>
		/// <param name="messageValidator">The message validator.</param>
		/// <param name="maxSerializedBodyLength">The maximum length to deserialize.</param>
        public override void DeserializeLengthAndBody(MessageValidator messageValidator, long maxSerializedBodyLength) {
            // there is no .. AndBody equivalent to Serialize as length is drawn from the header
            // so merely call Deserialize
            Deserialize(messageValidator, maxSerializedBodyLength);
        }

		/// <summary>
		/// Deserializes and consumes the length and body from the wire.
        /// Staging method to ensure MaxSerializedBodyLengthUndefined value is used by default.
        /// </summary>
		/// <param name="messageValidator">The message validator.</param>
        public override void DeserializeLengthAndBody(MessageValidator messageValidator) {
            // no Staging but no serialized length either- so just deserialize
            DeserializeLengthAndBody(messageValidator, MaxSerializedBodyLengthUndefined);
        }

		/// <summary>
		/// Determines the Serialized Length of the body, and ensures the length is not greater than messageLength.
        /// Staging method to ensure MaxSerializedBodyLengthUndefined value is used by default.
        /// </summary>
		/// <param name="messageValidator">The message validator.</param>
        /// <param name="maxSerializedBodyLength">The maximum body length to serialize.</param>
        internal static void ValidateSerializedLengthAndBody(MessageValidator messageValidator, long maxSerializedBodyLength ) {
            // get the initial length header
            byte serializedHeader = messageValidator.ValidateByteCopy();
            int serializedBodyLength = SerializedHeaderDefinitions.GetLength(serializedHeader);
            if (GetMaxSerializedBodyLength(serializedBodyLength) > maxSerializedBodyLength) {
                throw new MiddlewareException(StatusCode.StatusCodeInvalidParameter);
            }
            messageValidator.ValidateBytes(serializedBodyLength);
        }

        private static class SerializedHeaderDefinitions
        {
            // sign (bit 7) => 0 for positive or 1 for negative
            const int IsNegativeOffset = 0;
            const int IsNegativeLength = 1;
            // length (bits 5+6) => 00 -> 1 byte, 01 -> 2 bytes, 10 -> 4 bytes, 11 -> 8 bytes
            const int LengthOffset = IsNegativeOffset + IsNegativeLength;
            const int LengthLength = 2;
            // denominator (bits 0-4)
            const int DenominatorOffset = LengthOffset + LengthLength;
            const int DenominatorLength = 5;

            const byte LengthMask = (1 << LengthLength) - 1;
            const byte LengthShift = DenominatorLength;

            const byte DenominatorLengthMask = (1 << DenominatorLength) - 1;

            const byte NegativeShift = LengthShift + LengthLength;
            const byte NegativeMask = (1 << IsNegativeLength) - 1;

            public static int GetLength(byte serializedHeader ) {
                // The length code n encodes 2^n bytes: 0 → 1, 1 → 2, 2 → 4, 3 → 8.
                return 1 << ((serializedHeader >> LengthShift) & LengthMask);
            }

            public static Denominator GetDenominator(byte serializedHeader) {
                return (Denominator) (serializedHeader & DenominatorLengthMask);
            }

            public static bool IsNegative(byte serializedHeader) {
                return ((serializedHeader >> NegativeShift) & NegativeMask) != 0;
            }

            public static byte GetSerializedHeader(bool isNegative, long length, Denominator denominator ) {
                switch (length) {
                    case 1:
                        return (byte) ((BoolToInt(isNegative) << NegativeShift) | (int) denominator);
                    case 2:
                        return (byte) ((BoolToInt(isNegative) << NegativeShift) | (1 << LengthShift) | (int) denominator);
                    case 4:
                        return (byte) ((BoolToInt(isNegative) << NegativeShift) | (2 << LengthShift) | (int) denominator);
                    default:
                        // Any size other than 1, 2 or 4 is written with the eight-byte length
                        // code.
                        return (byte) ((BoolToInt(isNegative) << NegativeShift) | (LengthMask << LengthShift) | (int) denominator);
                }
            }
            private static int BoolToInt(bool b) {
                return (b) ? 1 : 0;
            }
        }


        /// <seealso cref="IFieldType.Serialize"/>
        public override void SerializeLengthAndBody(MessageBuilder messageBuilder) {
            // there is no .. AndBody equivalent to Serialize as length is drawn from the header
            // so merely call Serialize
            SerializeLengthAndBody(messageBuilder, MaxSerializedBodyLengthUndefined);
        }

        /// <seealso cref="IFieldType.Serialize"/>
        public void SerializeLengthAndBody(MessageBuilder messageBuilder, long maxSerializedBodyLength) {
            // there is no .. AndBody equivalent to Serialize as length is drawn from the header
            // so merely call Serialize which will count the header
            Serialize(messageBuilder, maxSerializedBodyLength);
        }

        /// <seealso cref="IFieldType.Serialize"/>
        public override void Serialize(MessageBuilder messageBuilder, long maxSerializedBodyLength) {
            if (!Initialized) {
                throw new MiddlewareException(StatusCode.StatusCodeNotInitialized);
            }
            // The wire carries the magnitude and the sign separately, so the body is always an
            // unsigned little-endian integer.
            long numeratorAbsoluteValue = GetAbsoluteValue();
            bool isFieldNegative = IsNegative();
            long valueSize = GetCompressedValueSize(numeratorAbsoluteValue);
            // check length
            if (GetMaxSerializedBodyLength((int)valueSize) > maxSerializedBodyLength) {
                throw new MiddlewareException(StatusCode.StatusCodeInvalidParameter);
            }

            byte serializedHeader = SerializedHeaderDefinitions.GetSerializedHeader(isFieldNegative, valueSize, denominator);
            messageBuilder.AppendByte(serializedHeader, Endian.EndianLittle);
            messageBuilder.AppendUIntegral(numeratorAbsoluteValue, (int)valueSize, Endian.EndianLittle);
        }

        /// <summary>
        /// Implements Assign.
        /// </summary>
        public override void Assign(IFieldType fieldType) {
            if (Object.ReferenceEquals(fieldType, this)) {
                return;
            }

            // Only another Rational is accepted. An uninitialized source resets this instance
            // instead of copying stale fields.
            if (Type != fieldType.Type) {
                throw new MiddlewareException(StatusCode.StatusCodeMismatch);
            }
            
            Rational rhs = (Rational) fieldType;

            if (rhs.isInitialized) {
                // Initialize copies the fields without validation, which suits a source that is
                // already a Rational.
                Initialize(rhs.numerator, rhs.denominator);
            } else {
                Reset();
            }
        }

        /// <seealso cref="IFieldType.GetSerializedLength"/>
        public override long GetSerializedLength() {
            return GetSerializedBodyLength();
        }

        private static int GetMaxSerializedBodyLength(int size) {
            return 1 + size; // 1 byte for header + size
        }

        public long GetSerializedBodyLength() {
            return Initialized ? GetMaxSerializedBodyLength((int) GetCompressedNumeratorSize()) : 0;
        }

        public long GetCompressedNumeratorSize() {
            return GetCompressedValueSize(GetAbsoluteValue(numerator));
        }

        public static long GetMaxSerializedLength( int size ) {
            return GetMaxSerializedBodyLength(size);
        }

        /// <summary>
        /// Determines the serialized length of a value
        /// </summary>
        /// <param name="value"> The value.</param>
        /// <returns>System.Int32.</returns>
        public int GetCompressedValueSize(long value) {
            // These size bands must agree with the length codes of the header, which only allow 1,
            // 2, 4 or 8 bytes.
            if (value <= 255) {
                return 1;
            }

            if (value <= 65535) {
                return 2;
            }

            if (value <= MaxSerializedBodyLengthUndefined) {
                return 4;
            }

            return 8;
        }

        /// <summary>
        /// Scales the numerator from the source denominator to the target denominator.
        /// </summary>
        /// <param name="numerator">The numerator.</param>
        /// <param name="sourceDenominator">The source denominator.</param>
        /// <param name="targetDenominator">The target denominator.</param>
        /// <returns>bool</returns>
        private bool ScaleNumerator(ref long numerator, Denominator sourceDenominator, Denominator targetDenominator) {

            if (sourceDenominator == targetDenominator) {
                return true;
            }
            // Undefined, and a cabinet target, have no numeric scale, so conversion throws instead
            // of returning false.
            if (Denominator.DenominatorUndefined == sourceDenominator ||
                Denominator.DenominatorUndefined == targetDenominator ||
                Denominator.DenominatorCabinet == targetDenominator) {
                        throw new MiddlewareException(StatusCode.StatusCodeOutOfRange);
            }

            DenominatorType sourceDenominatorType = denominatorTypeList[(int)sourceDenominator];
            DenominatorType targetDenominatorType = denominatorTypeList[(int)targetDenominator];

            // A multiplier source holds n*10^k. Against a divisor target it becomes n * 10^k *
            // divisor. Against another multiplier only the power difference is applied.
            if (sourceDenominatorType.IsMultiplier()) {
                if (targetDenominatorType.IsMultiplier()) {
                    if (sourceDenominatorType.Multiplier <= targetDenominatorType.Multiplier) {
                        return DivideNumerator(ref numerator, (targetDenominatorType.Multiplier / sourceDenominatorType.Multiplier));
                    }
                    return MultiplyNumerator(ref numerator, (sourceDenominatorType.Multiplier / targetDenominatorType.Multiplier));
                }
                return MultiplyNumerator(ref numerator, (sourceDenominatorType.Multiplier * targetDenominatorType.Divisor));
            }
            if (targetDenominatorType.IsMultiplier()) {
                return DivideNumerator(ref numerator, (targetDenominatorType.Multiplier * sourceDenominatorType.Divisor));
            }
            if ((sourceDenominatorType.IsDivisorDecimal() && targetDenominatorType.IsDivisorDecimal()) ||
                (sourceDenominatorType.IsDivisorBinary() && targetDenominatorType.IsDivisorBinary())) {
                // Within one family the divisors are powers of the same base, so the ratio between
                // them is an exact integer. Going to a coarser divisor rounds through
                // DivideNumerator.
                if (sourceDenominatorType.Divisor >= targetDenominatorType.Divisor) {
                    return DivideNumerator(ref numerator, (sourceDenominatorType.Divisor / targetDenominatorType.Divisor));
                }
                return MultiplyNumerator(ref numerator, (targetDenominatorType.Divisor / sourceDenominatorType.Divisor));
            }
            // For a mixed decimal and binary pair, the code multiplies by the target divisor
            // before dividing by the source divisor. This keeps precision. For example, 1/2
            // converted to one decimal place gives 1*10/2 = 5.
            if (MultiplyNumerator(ref numerator, targetDenominatorType.Divisor) == false) {
                return false;
            }
            return DivideNumerator(ref numerator, sourceDenominatorType.Divisor);
        }

        private bool MultiplyNumerator(ref long numerator, long multiplier) {
            // A zero numerator or a multiplier of one leaves the value untouched and always
            // succeeds. Otherwise each sign combination is tested against the long limits before
            // multiplying, and a false return leaves the numerator unchanged.
            if ((0 != numerator) && (1 != multiplier)) {
                if (0 != multiplier) {
                    if (numerator > 0) {
                        if (multiplier > 0) {
                            if (numerator > (MaxNumerator / multiplier)) {
                                return false;
                            }
                        } else if (multiplier < (MinNumerator / numerator)) {
                            return false;
                        }
                    } else if (multiplier < 0) {
                        if (-numerator > (MaxNumerator / -multiplier)) {
                            return false;
                        }
                    } else if (numerator < (MinNumerator / multiplier)) {
                        return false;
                    }
                }
                numerator = numerator * multiplier;
            }
            return true;
        }

        private bool DivideNumerator(ref long numerator, long divisor) {
            if (0 == divisor) {
                throw new MiddlewareException(StatusCode.StatusCodeOutOfRange);
            }            
            if (0 != numerator && 1 != divisor) {
                // The remainder is taken on magnitudes so the rounding decision does not depend on
                // the sign of the C# remainder.
                long remainder = GetAbsoluteValue(numerator) % GetAbsoluteValue(divisor);
                bool sameSign = ((numerator >= 0 && divisor >= 0) || (numerator < 0 && divisor < 0));
                numerator = numerator / divisor; 
                if (0 != remainder) {
                    if (sameSign) {
                        // Ties round toward positive infinity. For example, 5/2 becomes 3, -5/2
                        // becomes -2, and -7/2 becomes -3.
                        if ((2 * remainder) >= GetAbsoluteValue(divisor)) {
                            numerator = numerator + 1;
                        }
                    } else if ((2 * remainder) > GetAbsoluteValue(divisor)) {
                            numerator = numerator - 1;
                    }
                }
            }
            return true;
        }

        /// <seealso cref="IFieldType.Deserialize"/>
        public override void Deserialize(MessageValidator messageValidator, long maxSerializedBodyLength) {
            byte serializedHeader = messageValidator.ValidateByteCopy();
            int bodyLength = SerializedHeaderDefinitions.GetLength(serializedHeader);
            // The size is checked against the caller's limit before the body is read. The limit
            // includes one byte for the header.
            if (GetMaxSerializedBodyLength(bodyLength) > maxSerializedBodyLength) {
                throw new MiddlewareException(StatusCode.StatusCodeInvalidParameter);
            }
            ulong numeratorAbsoluteValue = messageValidator.ValidateUnsignedBinaryIntegral(bodyLength, Endian.EndianLittle);
            Denominator deserializedDenominator = SerializedHeaderDefinitions.GetDenominator(serializedHeader);
            // Five header bits can encode 0-31, but only indices below 30 have table rows.
            if (!IsValidDenominator(deserializedDenominator)) {
                throw new MiddlewareException(StatusCode.StatusCodeInvalidFormat);
            }

            // Undefined and cabinet values must carry a zero magnitude on the wire. Anything else
            // is rejected rather than silently dropped.
            if (Denominator.DenominatorUndefined == deserializedDenominator || Denominator.DenominatorCabinet == deserializedDenominator) {
                // check the unumerator specified by serialization is zero. (protocol condition 2b)
                if (0 != numeratorAbsoluteValue) {
                    throw new MiddlewareException(StatusCode.StatusCodeOutOfRange);
                }
                // override numerator for protocol condition 2a
                numerator = 0;
            } else if (SerializedHeaderDefinitions.IsNegative(serializedHeader)) {
                // A negative magnitude is accepted only up to long.MaxValue, so long.MinValue can
                // never be produced from the wire.
                if (numeratorAbsoluteValue > MaxNumerator) {
                    throw new MiddlewareException(StatusCode.StatusCodeOutOfRange);
                }
                numerator = -(long)numeratorAbsoluteValue;
            } else {
                if (numeratorAbsoluteValue > MaxNumerator) {
                    throw new MiddlewareException(StatusCode.StatusCodeOutOfRange);
                }
                numerator = (long)numeratorAbsoluteValue;
            }
            denominator = deserializedDenominator;
            isInitialized = true;
        }

        private static long GetAbsoluteValue(long value) {
	        return value >= 0 ? value : - value;
        }

		private long GetAbsoluteValue() {
			return numerator >= 0 ? numerator : - numerator;
        }

		private bool IsNegative() {
            return numerator < 0;
		}

		/// <summary>
		/// Intializes the numerator and denominator directly.
		/// </summary>
		/// <param name="numerator">The fieldtype's numerator.</param>
		/// <param name="denominator">The fieldtype's denominator.</param>
        public void Initialize(long numerator, Denominator denominator) {
            // Unlike Set, this does not validate its arguments and does not zero the numerator for
            // undefined or cabinet values.
            this.numerator = numerator;
            this.denominator = denominator;
            isInitialized = true;
        }

        /// <summary>
        /// Normalise to a Double ..
        /// </summary>
        public double Double {
            get {
                if( Initialized == false ) {
                    return 0;
                }
                
                long retNumerator = numerator;
                long retDivisor = 0;
                
                DenominatorType dt = denominatorTypeList[(int)denominator];
                if (dt.IsMultiplier()) {
                     // An uninitialized value, or a multiplier value that overflows when expanded,
                     // reads as 0 rather than throwing.
                     if (!MultiplyNumerator(ref retNumerator, dt.Multiplier)) {
                        return 0;
                    } 
                    retDivisor = 1; 
                } else { 
                    retDivisor = dt.Divisor; 
                }
                return (retNumerator / (double)retDivisor); // numerator/divisor;
            }
        }

        private long Divisor {
            get {
                long retDivisor;
                
                DenominatorType dt = denominatorTypeList[(int)denominator];
                
                if (dt.IsMultiplier()) {
                    if (!MultiplyNumerator(ref numerator, dt.Multiplier)) {
                        throw new MiddlewareException(StatusCode.StatusCodeOutOfRange);
                    } 
                    retDivisor = 1; 
                } else { 
                    retDivisor = dt.Divisor; 
                }
                return retDivisor;
            }
        }

		/// <summary>
		/// Set Numerator and Divisor proportionate to the specified denominator.
        /// Raises StatusCodeNotInitialized when the Rational is not initialized.
        /// Raises StatusCodeOutOfRange if the proportional divisor would overflow.
		/// </summary>
		/// <param name="numerator">The numerator to proportion to the denominator.</param>
		/// <param name="divisor">The divisor corresponding to the denominator.</param>
        public void GetNumeratorAndDivisor(ref long numerator, ref long divisor) {
            if (Initialized == false) {
                throw new MiddlewareException(StatusCode.StatusCodeNotInitialized);
            }
            numerator = this.numerator;
            DenominatorType dt = denominatorTypeList[(int)denominator];
            if (dt.IsMultiplier()){
                // A multiplier value is expanded into a plain integer with divisor 1, so callers
                // always receive numerator/divisor with divisor ≥ 1.
                if (!MultiplyNumerator(ref numerator, dt.Multiplier)) {
                    throw new MiddlewareException(StatusCode.StatusCodeOutOfRange);
                }
                divisor = 1;
            } else { 
                divisor = dt.Divisor;
            }
        }

        static void CompressNumeratorAndDivisor(ref long numerator, ref long divisor) {
            long highestCommonFactor = GetHighestCommonFactor(GetAbsoluteValue(numerator), GetAbsoluteValue(divisor));
            numerator = numerator/highestCommonFactor;
            divisor = divisor/highestCommonFactor;
        }

        /// <summary>
        /// Multipies the specified Rational with the current Rational by executing exact maths.
        /// </summary>
        /// <param name="rhs">The rhs.</param>
        /// <exception cref="MiddlewareException">Thrown when Rational is not proper format, 
        /// attempting to mutliply an undefined/unknown Rational and/or trying to exceed Rational capacities.</exception>
        public void Multiply(Rational rhs) {
            Multiply(rhs, true);
        }

        /// <summary>
        /// Multiplies the specified Rational with the current Rational using type of calculation specified.
        /// If Rational calculation is performed safely, this may result in a more accurate but slower algorithm to reduce precision
        /// where arthimetic operations may result in an overflow.
        /// </summary>
        /// <param name="rhs">The rhs.</param>
        /// <param name="isExactCalculation">if set to <c>true</c> [is exact calculation].</param>
        /// <exception cref="MiddlewareException">Thrown when Rational is not proper format, 
        /// attempting to mutliply an undefined/unknown Rational and/or trying to exceed Rational capacities.</exception>
        public void Multiply( Rational rhs, bool isExactCalculation ) {
            if (!Initialized || !rhs.Initialized) {
                throw new MiddlewareException(StatusCode.StatusCodeNotInitialized);
            }
            if (Denominator.DenominatorUndefined == denominator || Denominator.DenominatorUndefined == rhs.denominator) {
                throw new MiddlewareException(StatusCode.StatusCodeOutOfRange);
            }
            if (Denominator.DenominatorCabinet == denominator) {
                return;
            }
            if (Denominator.DenominatorCabinet == rhs.denominator) {
                numerator = 0;
                denominator = Denominator.DenominatorCabinet;
                return;
            }

            long lhsNumerator = 0;
            long lhsDivisor = 0;
            GetNumeratorAndDivisor(ref lhsNumerator, ref lhsDivisor);

            long rhsNumerator = 0;
            long rhsDivisor = 0;
            rhs.GetNumeratorAndDivisor(ref rhsNumerator, ref rhsDivisor);

            Multiply(isExactCalculation, lhsNumerator, lhsDivisor, rhsNumerator, rhsDivisor);
        }

        /// <summary>
        /// Multiplies the specified UInt with the current Rational by executing best effort maths.
        /// </summary>
        /// <param name="rhs">The rhs.</param>
        /// <exception cref="MiddlewareException">Thrown when Rational is not proper format, 
        /// attempting to mutliply an undefined/unknown Rational and/or trying to exceed Rational capacities.</exception>
        public void Multiply( UInt rhs ) {
            if (Initialized == false || rhs.Initialized == false) {
                throw new MiddlewareException(StatusCode.StatusCodeNotInitialized);
            }
            if (Denominator.DenominatorUndefined == denominator) {
                throw new MiddlewareException(StatusCode.StatusCodeOutOfRange);
            }
            if (Denominator.DenominatorCabinet == denominator) {
                return;
            }

            long lhsNumerator = 0;
            long lhsDivisor = 0;
            GetNumeratorAndDivisor(ref lhsNumerator, ref lhsDivisor);

            long rhsNumerator = rhs.Value;
            long rhsDivisor = 1;

            Multiply(false, lhsNumerator, lhsDivisor, rhsNumerator, rhsDivisor);
        }

        /// <summary>
        /// Multiplies the specified SInt with the current Rational by executing best effort maths.
        /// </summary>
        /// <param name="rhs">The rhs.</param>
        /// <exception cref="MiddlewareException">Thrown when Rational is not proper format, 
        /// attempting to mutliply an undefined/unknown Rational and/or trying to exceed Rational capacities.</exception>
        public void Multiply( SInt rhs ) {
            if (Initialized == false || rhs.Initialized == false) {
                throw new MiddlewareException(StatusCode.StatusCodeNotInitialized);
            }
            if (Denominator.DenominatorUndefined == denominator) {
                throw new MiddlewareException(StatusCode.StatusCodeOutOfRange);
            }
            if (Denominator.DenominatorCabinet == denominator) {
                return;
            }

            long lhsNumerator = 0;
            long lhsDivisor = 0;
            GetNumeratorAndDivisor(ref lhsNumerator, ref lhsDivisor);

            long rhsNumerator = rhs.Value;
            long rhsDivisor = 1;

            Multiply(false, lhsNumerator, lhsDivisor, rhsNumerator, rhsDivisor);
        }

        /// <summary>
        /// Multiplies the specified left hand side and right hand side numerator/divisor.
        /// </summary>
        /// <param name="isExactCalculation">if set to <c>true</c> [is exact calculation].</param>
        /// <param name="numerator">The left hand side numerator.</param>
        /// <param name="divisor">The left hand side divisor.</param>
        /// <param name="rhsNumerator">The right hand side numerator.</param>
        /// <param name="rhsDivisor">The right hand side divisor.</param>
        /// <exception cref="MiddlewareException">Thrown when Rational is not proper format, 
        /// attempting to mutliply an undefined/unknown Rational and/or trying to exceed Rational capacities.</exception>
        private void Multiply(bool isExactCalculation, long numerator, long divisor, long rhsNumerator, long rhsDivisor) {
            // sequence is important: lhs must not be used after this point.
            bool wasTruncated = (1 == divisor && 1 == rhsDivisor) || 
                0 == divisor % 10 || 0 == rhsDivisor % 10;
            CompressNumeratorAndDivisor(ref numerator, ref divisor);
            CompressNumeratorAndDivisor(ref rhsNumerator, ref rhsDivisor);
            Denominator deriveddenominator = Denominator.DenominatorWhole;

            if (isExactCalculation) {
                if (!MultiplyNumerator(ref numerator, rhsNumerator)) {
                    throw new MiddlewareException(StatusCode.StatusCodeOutOfRange);
                }
                if (!MultiplyNumerator(ref divisor, rhsDivisor)) {
                    throw new MiddlewareException(StatusCode.StatusCodeOutOfRange);
                }
                // The product is reduced before a denominator is chosen, because the table holds
                // only powers of ten up to 10^9 and powers of two up to 512.
                CompressNumeratorAndDivisor(ref numerator, ref divisor);
                if (!ScaleNumerator(ref numerator, divisor, wasTruncated, ref deriveddenominator)) {
                    throw new MiddlewareException(StatusCode.StatusCodeInvalidParameter);
                }
            } else {
                long multiplier = 1;
                // Best-effort mode drops decimal digits from the larger factor until the product
                // fits. When a divisor cannot shrink, the lost factor of ten is tracked in
                // multiplier instead.
                while (!MultiplyNumerator(ref numerator, rhsNumerator)) { // whilst overflow occurs
                    if (numerator > rhsNumerator) {
                        numerator = numerator/10;
                    } else {
                        rhsNumerator = rhsNumerator/10;
                    }
                    if (divisor >= 10 || rhsDivisor >= 10) {
                        if (divisor > rhsDivisor) {
                            divisor = divisor/10;
                        } else {
                            rhsDivisor = rhsDivisor/10;
                        }
                    } else {
                        multiplier *= 10;
                    }
                }
                while (!MultiplyNumerator(ref divisor, rhsDivisor)) { // whilst overflow occurs
                    if (numerator > rhsNumerator) {
                        numerator = numerator/10;
                    } else {
                        rhsNumerator = rhsNumerator/10;
                    }
                    if (divisor >= 10 || rhsDivisor >= 10) {
                        if (divisor > rhsDivisor) {
                            divisor = divisor/10;
                        } else {
                            rhsDivisor = rhsDivisor/10;
                        }
                    } else {
                        multiplier *= 10;
                    }
                }
                if (multiplier > 1) {
                    DivideNumerator(ref numerator, divisor);
                    try {
                        // If multiplier has no matching multiplier row, the result cannot be
                        // represented.
                        deriveddenominator = GetDenominatorByMultiplier(multiplier);
                    } catch (MiddlewareException) {
                        throw new MiddlewareException(StatusCode.StatusCodeOutOfRange);
                    }
                } else {
                    CompressNumeratorAndDivisor(ref numerator, ref divisor);
                    try {
                        ScaleNumeratorToBestPrecision(ref numerator, divisor, wasTruncated, ref deriveddenominator);
                    } catch(MiddlewareException me) {
                        LoggerHelper.TraceError(me.ToString());
                    }
                }
            }

            this.numerator =  numerator;
            this.denominator = deriveddenominator;
        }

        /// <summary>
        /// Implements Divide(Rational,is exact)
        /// </summary>
        public void Divide(Rational rhs, bool isExactCalculation) {
            if (!Initialized || !rhs.Initialized) {
                throw new MiddlewareException(StatusCode.StatusCodeNotInitialized);
            }
            if (Denominator.DenominatorUndefined == denominator || Denominator.DenominatorUndefined == rhs.denominator) {
                throw new MiddlewareException(StatusCode.StatusCodeOutOfRange);
            }
            if (Denominator.DenominatorCabinet == rhs.denominator) {
                throw new MiddlewareException(StatusCode.StatusCodeOutOfRange);
            }
            if (Denominator.DenominatorCabinet == denominator) {
                return;
            }

            long lhsNumerator = 0;
            long lhsDivisor = 0;
            GetNumeratorAndDivisor(ref lhsNumerator, ref lhsDivisor);

            long rhsNumerator = 0;
            long rhsDivisor = 0;
            rhs.GetNumeratorAndDivisor(ref rhsNumerator, ref rhsDivisor);

            Divide(isExactCalculation, lhsNumerator, lhsDivisor, rhsNumerator, rhsDivisor);
        }

        /// <summary>
        /// Divides the current Rational by the specified UInt performing best effort calculations.
        /// </summary>
        /// <param name="rhs">The rhs.</param>
        public void Divide(UInt rhs) {
            if (!Initialized || !rhs.Initialized) {
                throw new MiddlewareException(StatusCode.StatusCodeNotInitialized);
            }
            if (Denominator.DenominatorUndefined == denominator) {
                throw new MiddlewareException(StatusCode.StatusCodeOutOfRange);
            }
            if (Denominator.DenominatorCabinet == denominator) {
                return;
            }

            long lhsNumerator = 0;
            long lhsDivisor = 0;
            GetNumeratorAndDivisor(ref lhsNumerator, ref lhsDivisor);

            long rhsNumerator = rhs.Value;
            long rhsDivisor = 1;

            Divide(false, lhsNumerator, lhsDivisor, rhsNumerator, rhsDivisor);
        }

        /// <summary>
        /// Divides the current Rational by the specified SInt performing best effort calculations.
        /// </summary>
        /// <param name="rhs">The rhs.</param>
        public void Divide(SInt rhs) {
            if (!Initialized || !rhs.Initialized) {
                throw new MiddlewareException(StatusCode.StatusCodeNotInitialized);
            }
            if (Denominator.DenominatorUndefined == denominator) {
                throw new MiddlewareException(StatusCode.StatusCodeOutOfRange);
            }
            if (Denominator.DenominatorCabinet == denominator) {
                return;
            }

            long lhsNumerator = 0;
            long lhsDivisor = 0;
            GetNumeratorAndDivisor(ref lhsNumerator, ref lhsDivisor);

            long rhsNumerator = rhs.Value;
            long rhsDivisor = 1;

            Divide(false, lhsNumerator, lhsDivisor, rhsNumerator, rhsDivisor);
        }

        /// <summary>
        /// Divides the specified lhs and rhs.
        /// </summary>
        /// <param name="isExactCalculation">if set to <c>true</c> [is exact calculation].</param>
        /// <param name="numerator">The left hand side numerator.</param>
        /// <param name="divisor">The left hand side divisor.</param>
        /// <param name="rhsNumerator">The right hand side numerator.</param>
        /// <param name="rhsDivisor">The right hand side divisor.</param>
        private void Divide(bool isExactCalculation, long numerator, long divisor, long rhsNumerator, long rhsDivisor) {
            // sequence is important: lhs must not be used after this point.
            bool wasTruncated = (1 == divisor && 1 == rhsDivisor) || 
                0 == divisor % 10 || 0 == rhsDivisor % 10;
            CompressNumeratorAndDivisor(ref numerator, ref divisor);
            CompressNumeratorAndDivisor(ref rhsNumerator, ref rhsDivisor);
            // Dividing by a/b is multiplying by b/a. The sign moves into the new numerator so the
            // resulting divisor stays positive.
            long divisorNumerator =  rhsNumerator >= 0 ? rhsDivisor : -rhsDivisor;
            long rhsAbsNumerator = GetAbsoluteValue(rhsNumerator);
            Denominator deriveddenominator = Denominator.DenominatorWhole;

            if (isExactCalculation) {
                // exact calculation: no loss of precision allowed
                if (!MultiplyNumerator(ref numerator, divisorNumerator)) {
                    throw new MiddlewareException(StatusCode.StatusCodeOutOfRange);
                }
                if (!MultiplyNumerator(ref divisor, rhsAbsNumerator)) {
                    throw new MiddlewareException(StatusCode.StatusCodeOutOfRange);
                }                
                CompressNumeratorAndDivisor(ref numerator, ref divisor);
                if (!ScaleNumerator(ref numerator, divisor, wasTruncated, ref deriveddenominator)) {
                    throw new MiddlewareException(StatusCode.StatusCodeInvalidParameter);
                }
            } else {
                // best effort calculation: result is precise to a limited number of decimal places but is faster.
                // truncate (divide by ten) to avoid overflow
                long multiplier = 1;
                while (!MultiplyNumerator(ref numerator, divisorNumerator)) { // whilst overflow occurs
                    if (numerator > divisorNumerator) {
                        numerator = numerator/10;
                    } else {
                        divisorNumerator = divisorNumerator/10;
                    }
                    if (divisor >= 10 || rhsAbsNumerator >= 10) {
                        if (divisor > rhsAbsNumerator) {
                            divisor = divisor/10;
                        } else {
                            rhsAbsNumerator = rhsAbsNumerator/10;
                        }
                    } else {
                        multiplier *= 10;
                    }
                }
                while (!MultiplyNumerator(ref divisor, rhsAbsNumerator)) { // whilst overflow occurs
                    if (numerator > rhsNumerator) {
                        numerator = numerator/10;
                    } else {
                        divisorNumerator = divisorNumerator/10;
                    }
                    if (divisor >= 10 || rhsAbsNumerator >= 10) {
                        if (divisor > rhsAbsNumerator) {
                            divisor = divisor/10;
                        } else {
                            rhsAbsNumerator = rhsAbsNumerator/10;
                        }
                    } else {
                        multiplier *= 10;
                    }
                }
                if (multiplier > 1) {
                    DivideNumerator(ref numerator, divisor);
                    deriveddenominator = GetDenominatorByMultiplier(multiplier);
                } else {
                    CompressNumeratorAndDivisor(ref numerator, ref divisor);
                    ScaleNumeratorToBestPrecision(ref numerator, divisor, wasTruncated, ref deriveddenominator);
                }
            }
            this.numerator =  numerator;
            this.denominator = deriveddenominator;
        }


        /// <summary>
        /// Divides the specified Rational from the current Rational by executing exact maths.
        /// </summary>
        /// <param name="rhs">The rhs.</param>
        public void Divide( Rational rhs ) {
            Divide( rhs, true );
        }

        /// <summary>
        /// Adds the specified Rational to the current Rational with/without attempting to maintain a lossless calculation..
        /// </summary>
        /// <param name="rhs">The rhs.</param>
        /// <param name="isExactCalculation">if set to <c>true</c> [is exact calculation].</param>
        /// <exception cref="MiddlewareException">Thrown when Rational is not proper format, 
        /// attempting to mutliply an undefined/unknown Rational and/or trying to exceed Rational capacities.</exception>
        public void Add(Rational rhs, bool isExactCalculation) {    // exact or best functionality.
            if (!Initialized || !rhs.Initialized) {
                throw new MiddlewareException(StatusCode.StatusCodeNotInitialized);
            }
            
            long lhsNumerator = numerator;
            long rhsNumerator = rhs.numerator;
            Denominator lhsDenominator = denominator;
            Denominator rhsDenominator = rhs.denominator;
            Add(isExactCalculation, lhsNumerator, rhsNumerator, lhsDenominator, rhsDenominator);
        }

        /// <summary>
        /// Adds the specified UInt to the current Rational by executing best effort maths.
        /// </summary>
        /// <param name="rhs">The rhs.</param>
        /// <exception cref="MiddlewareException">Thrown when Rational is not proper format, 
        /// attempting to mutliply an undefined/unknown Rational and/or trying to exceed Rational capacities.</exception>
        public void Add(UInt rhs) {
            if (!Initialized || !rhs.Initialized) {
                throw new MiddlewareException(StatusCode.StatusCodeNotInitialized);
            }
            
            long lhsNumerator = numerator;
            long rhsNumerator = rhs.Value;
            Denominator lhsDenominator = denominator;
            Denominator rhsDenominator = Denominator.DenominatorWhole;
            Add(false, lhsNumerator, rhsNumerator, lhsDenominator, rhsDenominator);
        }

        /// <summary>
        /// Adds the specified SInt to the current Rational by executing best effort maths.
        /// </summary>
        /// <param name="rhs">The rhs.</param>
        /// <exception cref="MiddlewareException">Thrown when Rational is not proper format, 
        /// attempting to mutliply an undefined/unknown Rational and/or trying to exceed Rational capacities.</exception>
        public void Add(SInt rhs) {
            if (!Initialized || !rhs.Initialized) {
                throw new MiddlewareException(StatusCode.StatusCodeNotInitialized);
            }
            
            long lhsNumerator = numerator;
            long rhsNumerator = rhs.Value;
            Denominator lhsDenominator = denominator;
            Denominator rhsDenominator = Denominator.DenominatorWhole;
            Add(false, lhsNumerator, rhsNumerator, lhsDenominator, rhsDenominator);
        }

        /// <summary>
        /// Adds the specified left hand side and right hand side numerators and denominators.
        /// </summary>
        /// <param name="isExactCalculation">if set to <c>true</c> [is exact calculation].</param>
        /// <param name="numerator">The left hand side numerator.</param>
        /// <param name="rhsNumerator">The right hand side numerator.</param>
        /// <param name="denominator">The left hand side denominator.</param>
        /// <param name="rhsDenominator">The right hand side denominator.</param>
        /// <exception cref="MiddlewareException">Thrown when Rational is not proper format, 
        /// attempting to mutliply an undefined/unknown Rational and/or trying to exceed Rational capacities.</exception>
        private void Add(bool isExactCalculation, long numerator, long rhsNumerator, Denominator denominator, Denominator rhsDenominator) {
            Denominator workingDenominator;
            if (denominator != rhsDenominator) {
                // normalise before adding
                workingDenominator = GetLowestCommonDenominator(denominator, rhsDenominator);
                if (isExactCalculation) {
                    // exact calculation: no loss of precision allowed
                    if (!ScaleNumerator(ref numerator, denominator, workingDenominator)) {
                        throw new MiddlewareException(StatusCode.StatusCodeOutOfRange);
                    }
                    denominator = workingDenominator;
                    if (!ScaleNumerator(ref rhsNumerator, rhsDenominator, workingDenominator)) {
                        throw new MiddlewareException(StatusCode.StatusCodeOutOfRange);
                    }
                } else {
                    // best effort calculation: result is precise to a limited number of decimal places
                    ScaleNumeratorToBestPrecision(ref numerator, denominator, ref workingDenominator);
                    denominator = workingDenominator;
                    ScaleNumeratorToBestPrecision(ref rhsNumerator, rhsDenominator, ref workingDenominator);
                    if (denominator != workingDenominator) {
                        if (!ScaleNumerator(ref numerator, denominator, workingDenominator)) {
                            throw new MiddlewareException(StatusCode.StatusCodeOutOfRange);
                        }
                        denominator = workingDenominator;
                    }
                }
            }

            try {
                numerator = IncrementNumerator(numerator, rhsNumerator);
            } catch (MiddlewareException me) {
                if (isExactCalculation) {
                    throw new MiddlewareException(me.StatusCode);
                }
                // increment failed due to overflow, 
                // rescale both to result in loss of precision
                workingDenominator = denominator;
                while (true) {
                    // In best-effort mode both operands are coarsened one step at a time until the
                    // sum fits, losing low-order precision.
                    Denominator previousDenominator = workingDenominator;
                    workingDenominator = GetLowerDenominator(workingDenominator);
                    if (!ScaleNumerator(ref numerator, previousDenominator, workingDenominator)) {
                        throw new MiddlewareException(StatusCode.StatusCodeOutOfRange);
                    }
                    if (!ScaleNumerator(ref rhsNumerator, previousDenominator, workingDenominator)) {
                        throw new MiddlewareException(StatusCode.StatusCodeOutOfRange);
                    }
                    try {
                        numerator = IncrementNumerator(numerator, rhsNumerator);
                        break;
                    } catch (MiddlewareException) {
                        // still overflowing, try the next lower denominator
                    }
                }
                denominator = workingDenominator;
            }
            // Only divisor denominators are reduced. Multiplier results are stored as they are.
            DenominatorType dt = denominatorTypeList[(int)denominator];
            if (dt.IsDivisor()) { 
                // Denominator
                long divisorMultiplier = dt.IsDivisorBinary() ? 2 : 10;
                long performedShifts = 0;
                long divisor = dt.Divisor;
                // Trailing factors of the base are stripped while the divisor stays above 1. For
                // example, 1500 at three decimal places becomes 15 at one decimal place, and 12/16
                // becomes 3/4.
                while (divisor > 1 && 0 == numerator % divisorMultiplier) {
                    numerator = numerator / divisorMultiplier;
                    divisor = divisor / divisorMultiplier;
                    performedShifts++;
                }
                if (0 != performedShifts) {
                    // Stepping back by performedShifts relies on consecutive table rows for each
                    // decimal and binary family. A divisor reduced to 1 maps to index 0, the whole
                    // denominator.
                    denominator = divisor > 1 ? cahedDenominator[(int)denominator - performedShifts] :  0;
                }
            }
            this.numerator = numerator;
            this.denominator = denominator;
        }

        /// <summary>
        /// Adds the specified Rational to the current Rational by executing exact maths.
        /// </summary>
        /// <param name="rhs">The RHS.</param>
        /// <exception cref="MiddlewareException">Thrown when Rational is not proper format, 
        /// attempting to mutliply an undefined/unknown Rational and/or trying to exceed Rational capacities.</exception>
        public void Add(Rational rhs) {
            Add(rhs, true);
        }

        /// <summary>
        /// Subtracts the specified Rational to the current Rational with/without attempting to maintain a lossless calculation.
        /// </summary>
        /// <param name="rhs">The RHS.</param>
        /// <param name="isExactCalculation">if set to <c>true</c> [is exact calculation].</param>
        /// <exception cref="MiddlewareException">Thrown when Rational is not proper format, 
        /// attempting to mutliply an undefined/unknown Rational and/or trying to exceed Rational capacities.</exception>
        public void Subtract(Rational rhs, bool isExactCalculation ) {    // exact or best functionality.
            if (!Initialized || !rhs.Initialized) {
                throw new MiddlewareException(StatusCode.StatusCodeNotInitialized);
            }
            long lhsNumerator = numerator;
            long rhsNumerator = rhs.numerator;
            Denominator lhsDenominator = denominator;
            Denominator rhsDenominator = rhs.denominator;
            Subtract(isExactCalculation, lhsNumerator, rhsNumerator, lhsDenominator, rhsDenominator);
        }

        /// <summary>
        /// Subtracts the specified UInt to the current Rational by executing best effort maths.
        /// </summary>
        /// <param name="rhs">The rhs.</param>
        /// <exception cref="MiddlewareException">Thrown when Rational is not proper format, 
        /// attempting to mutliply an undefined/unknown Rational and/or trying to exceed Rational capacities.</exception>
        public void Subtract(UInt rhs) {
            if (!Initialized || !rhs.Initialized) {
                throw new MiddlewareException(StatusCode.StatusCodeNotInitialized);
            }
            
            long lhsNumerator = numerator;
            long rhsNumerator = rhs.Value;
            Denominator lhsDenominator = denominator;
            Denominator rhsDenominator = Denominator.DenominatorWhole;
            Subtract(false, lhsNumerator, rhsNumerator, lhsDenominator, rhsDenominator);
        }

        /// <summary>
        /// Subtracts the specified SInt to the current Rational by executing best effort maths.
        /// </summary>
        /// <param name="rhs">The rhs.</param>
        /// <exception cref="MiddlewareException">Thrown when Rational is not proper format, 
        /// attempting to mutliply an undefined/unknown Rational and/or trying to exceed Rational capacities.</exception>
        public void Subtract(SInt rhs) {
            if (!Initialized || !rhs.Initialized) {
                throw new MiddlewareException(StatusCode.StatusCodeNotInitialized);
            }
            
            long lhsNumerator = numerator;
            long rhsNumerator = rhs.Value;
            Denominator lhsDenominator = denominator;
            Denominator rhsDenominator = Denominator.DenominatorWhole;
            Subtract(false, lhsNumerator, rhsNumerator, lhsDenominator, rhsDenominator);
        }

        /// <summary>
        /// Subtracts the specified left hand side and right hand side numerators and denominators.
        /// </summary>
        /// <param name="isExactCalculation">if set to <c>true</c> [is exact calculation].</param>
        /// <param name="numerator">The left hand side numerator.</param>
        /// <param name="rhsNumerator">The right hand side numerator.</param>
        /// <param name="denominator">The left hand side denominator.</param>
        /// <param name="rhsDenominator">The right hand side denominator.</param>
        /// <exception cref="MiddlewareException">Thrown when Rational is not proper format, 
        /// attempting to mutliply an undefined/unknown Rational and/or trying to exceed Rational capacities.</exception>
        private void Subtract(bool isExactCalculation, long numerator, long rhsNumerator,  Denominator denominator, Denominator rhsDenominator) {
            Denominator workingDenominator;
            if (denominator != rhsDenominator) {
                // normalise before subtracting
                workingDenominator = GetLowestCommonDenominator(denominator, rhsDenominator);
                if (isExactCalculation) {
                    // exact subtraction: no loss of precision allowed
                    if (!ScaleNumerator(ref numerator, denominator, workingDenominator)) {
                        throw new MiddlewareException(StatusCode.StatusCodeOutOfRange);
                    }
                    denominator = workingDenominator;
                    if (!ScaleNumerator(ref rhsNumerator, rhsDenominator, workingDenominator)) {
                        throw new MiddlewareException(StatusCode.StatusCodeOutOfRange);
                    }
                } else {
                    // best effort calculation: result is precise to a limited number of decimal places.
                    ScaleNumeratorToBestPrecision(ref numerator, denominator, ref workingDenominator);
                    denominator = workingDenominator;
                    ScaleNumeratorToBestPrecision(ref rhsNumerator, rhsDenominator, ref workingDenominator);
                    if (denominator != workingDenominator) {
                        if (!ScaleNumerator(ref numerator, denominator, workingDenominator)) {
                            throw new MiddlewareException(StatusCode.StatusCodeOutOfRange);
                        }
                        denominator = workingDenominator;
                    }
                }
            }

            try {
                numerator = DecrementNumerator(numerator, rhsNumerator);
            } catch (MiddlewareException me) {
                if (isExactCalculation) {
                    throw new MiddlewareException(me.StatusCode);
                }
                // decrement failed due to overflow, 
                // rescale both to result in loss of precision
                workingDenominator = denominator;
                while (true) {
                    Denominator previousDenominator = workingDenominator;
                    workingDenominator = GetLowerDenominator(workingDenominator);
                    if (!ScaleNumerator(ref numerator, previousDenominator, workingDenominator)) {
                        throw new MiddlewareException(StatusCode.StatusCodeOutOfRange);
                    }
                    if (!ScaleNumerator(ref rhsNumerator, previousDenominator, workingDenominator)) {
                        throw new MiddlewareException(StatusCode.StatusCodeOutOfRange);
                    }
                    try {
                        numerator = DecrementNumerator(numerator, rhsNumerator);
                        break;
                    } catch (MiddlewareException) {
                        // still overflowing, try the next lower denominator
                    }
                }
                denominator = workingDenominator;
            }
            // Same trailing-factor reduction as in Add. It depends on consecutive table rows for
            // the decimal and binary families.
            DenominatorType dt = denominatorTypeList[(int)denominator];
            if (dt.IsDivisor()) { 
                // Denominator
                long divisorMultiplier = dt.IsDivisorBinary() ? 2 : 10;
                long performedShifts = 0;
                long divisor = dt.Divisor;
                while (divisor > 1 && 0 == numerator % divisorMultiplier) {
                    numerator = numerator / divisorMultiplier;
                    divisor = divisor / divisorMultiplier;
                    performedShifts++;
                }
                if (0 != performedShifts) {
                    denominator = divisor > 1 ? cahedDenominator[(int)denominator - performedShifts] :  0;
                }
            }
            this.numerator = numerator;
            this.denominator = denominator;
        }

        /// <summary>
        /// Subtracts the specified Rational to the current Rational by executing exact maths.
        /// </summary>
        /// <param name="rhs">The RHS.</param>
        /// <exception cref="MiddlewareException">Thrown when Rational is not proper format, 
        /// attempting to mutliply an undefined/unknown Rational and/or trying to exceed Rational capacities.</exception>
        public void Subtract(Rational rhs) {
            Subtract(rhs, true);
        }


        private Denominator GetDenominatorByMultiplier(long multiplier) {
            if (0 == multiplier) {
                throw new MiddlewareException(StatusCode.StatusCodeOutOfRange);
            }
            for (int denominatorIndex = 0; denominatorIndex < cahedDenominator.Length; denominatorIndex++) {
                DenominatorType dt = denominatorTypeList[denominatorIndex];
                if (dt.IsMultiplier() && dt.Multiplier == multiplier) {
                    // Besides returning the match, this also assigns it to the instance's
                    // denominator field.
                    return denominator = cahedDenominator[denominatorIndex];
                }
            }
            throw new MiddlewareException(StatusCode.StatusCodeInvalidParameter);
        }

        /// <summary>
        /// Scales the numerator.
        /// </summary>
        /// <param name="numerator">The numerator.</param>
        /// <param name="divisor">The divisor.</param>
        /// <param name="shouldOnlyReturnDecimalDenominator">if set to <c>true</c> returns decimal.</param>
        /// <param name="denominator">The denominator.</param>
        /// <returns>true if successful; otherwise, false.</returns>
        private bool ScaleNumerator( ref long numerator, long divisor, bool shouldOnlyReturnDecimalDenominator, ref Denominator denominator ) {
            if (false == GetDenominatorByDivisorOrMultiple(divisor, shouldOnlyReturnDecimalDenominator, ref denominator)) {
                return false;
            }
            // The numerator is scaled by the ratio of the chosen divisor to the actual one. For
            // example, 3/4 becomes 75 over 100.
            return MultiplyNumerator(ref numerator, denominatorTypeList[(int)denominator].Divisor / divisor);            
        }

        private bool GetDenominatorByDivisorOrMultiple(long divisor, bool shouldOnlyReturnDecimalDenominator, ref Denominator denominator) {
            if (0 == divisor) {
                throw new MiddlewareException(StatusCode.StatusCodeOutOfRange);
            }

            bool hasBeenSetApproximate = false;
            DenominatorType dt;
            // First try decimal and or binary
            for (int denominatorIndex = 0; denominatorIndex < 10; denominatorIndex++) {
                dt = denominatorTypeList[denominatorIndex];
                if (dt.Divisor == divisor) {
                    denominator = cahedDenominator[denominatorIndex];
                    return true;
                }
                if (!hasBeenSetApproximate && 0 == dt.Divisor % divisor) {
                    denominator = cahedDenominator[denominatorIndex];
                    hasBeenSetApproximate = true;
                }
            }
            if (!shouldOnlyReturnDecimalDenominator) {
                // next try exact multiple
                dt = denominatorTypeList[(int)Denominator.DenominatorHalf];
                // Rows 19-27 are the binary fractions 1/2 to 1/512. They are tried only for an
                // exact match.
                for (int denominatorIndex = 19; denominatorIndex < 28; denominatorIndex++) {
                    dt = denominatorTypeList[denominatorIndex];
                    if (dt.Divisor == divisor) {
                        denominator = cahedDenominator[denominatorIndex];
                        return true;
                    }
                }
            }
            return hasBeenSetApproximate;
        }

        private bool ScaleNumeratorToBestPrecision(ref long numerator, long divisor, bool shouldOnlyReturnDecimalDenominator, ref Denominator denominator) {
            bool hadSuccess = false;
            if (GetDenominatorByDivisorOrMultiple(divisor, shouldOnlyReturnDecimalDenominator, ref denominator) == false) {
                // Couldn't set best precision
                // Use decimal notation in last resort and check for 9 decimal places.
                DenominatorType dt = denominatorTypeList[9];
                if (MultiplyNumerator(ref numerator, dt.Divisor) == true) {
                    try {
                        DivideNumerator(ref numerator, divisor);
                    } catch (MiddlewareException me) {
                        LoggerHelper.TraceError(me.ToString());
                    }
                    denominator = Denominator.Denominator9DP;
                } else {
                    long remainder = numerator % divisor;
                    numerator = numerator / divisor;
                    int nDecimalPlaces = dt.DecimalPlaces;
                    long divisorMultiplier = dt.Divisor;
                    long remainderDivisor = divisor;
                    for (; nDecimalPlaces > 0; nDecimalPlaces--) {
                        if (MultiplyNumerator(ref remainder, divisorMultiplier)) {
                            break;
                        }
                        divisorMultiplier = divisorMultiplier / 10;
                    }
                    while (nDecimalPlaces < dt.DecimalPlaces && remainderDivisor >= 10) {
                        divisorMultiplier = divisorMultiplier * 10;
                        remainderDivisor = remainderDivisor / 10;
                        nDecimalPlaces++;
                    }
                    DivideNumerator(ref remainder, remainderDivisor);
                    // Initialize numerator and denominator
                    for (; nDecimalPlaces > 0; nDecimalPlaces--) {
                        if (MultiplyNumerator(ref numerator, divisorMultiplier)) {
                            break;
                        }
                        remainder = remainder / 10;
                        divisorMultiplier = divisorMultiplier / 10;
                    }
                    while (nDecimalPlaces > 0) {
                        try {
                            numerator = IncrementNumerator(numerator, remainder);
                            break;
                        } catch (MiddlewareException) {
                            numerator = numerator / 10;
                            remainder = remainder / 10;
                            nDecimalPlaces--;
                        }
                    }
                    try {
                        denominator = GetDenominatorByDecimalPlaces(nDecimalPlaces);
                    } catch (MiddlewareException) {
                        // keep default
                    }
                }
                DenominatorType fdt = denominatorTypeList[(int)denominator];
                if (fdt.IsDivisor()) {
                    long divisorMultiplier = fdt.IsDivisorBinary() ? 2 : 10;
                    long performedShifts = 0;
                    divisor = fdt.Divisor;
                    while (divisor > 1 && 0 == numerator % divisorMultiplier) {
                        numerator = numerator / divisorMultiplier;
                        divisor = divisor / divisorMultiplier;
                        performedShifts++;
                    }
                    if (0 != performedShifts) {
                        denominator = divisor > 1 ? cahedDenominator[(int)denominator - performedShifts] :  0;
                    }
                }
                hadSuccess = true;
            } else {
                hadSuccess = MultiplyNumerator(ref numerator, denominatorTypeList[(int)denominator].Divisor / divisor);
            }
            return hadSuccess;
        }

        private Denominator GetDenominatorByDecimalPlaces(int nDecimalPlaces) {
            DenominatorType tdt = denominatorTypeList[9];
            if (nDecimalPlaces > tdt.DecimalPlaces) {
                throw new MiddlewareException(StatusCode.StatusCodeInvalidParameter);
            }
            // Zero places maps to whole. Otherwise the decimal rows start at Denominator1DP, so
            // three places gives index Denominator1DP + 2.
            return cahedDenominator[0 != nDecimalPlaces ? ((int)Denominator.Denominator1DP) + nDecimalPlaces - 1 : 0];
        }

        private long IncrementNumerator(long numerator, long increment) {
            if (0 != increment) {
                if (numerator > 0) {
                    if (increment > 0) {
                        // The overflow test is done before adding. Operands of opposite sign
                        // cannot overflow, so they are added directly.
                        if (numerator > MaxNumerator - increment) {
                            throw new MiddlewareException(StatusCode.StatusCodeOutOfRange);
                        }
                    }
                } else if (numerator < 0) {
                    if (increment < 0) {
                        if (numerator < MinNumerator - increment) {
                            throw new MiddlewareException(StatusCode.StatusCodeOutOfRange);
                        }
                    }
                }
                numerator = numerator + increment;
            }
            return numerator;
        }

        private void ScaleNumeratorToBestPrecision(ref long numerator, Denominator sourceDenominator, ref Denominator targetDenominator) {
            // The target is coarsened until the numerator fits. The loop ends only when scaling
            // succeeds or GetLowerDenominator throws.
            while (!ScaleNumerator(ref numerator, sourceDenominator, targetDenominator)) {
                targetDenominator = GetLowerDenominator(targetDenominator);
            };
        }

        private Denominator GetLowerDenominator( Denominator denominator) {
            DenominatorType dt = denominatorTypeList[(int)denominator];
            if (!dt.IsMultiplier()) {
                // A coarser step for divisor rows: for example, three decimal places becomes two,
                // and one decimal place or a half becomes whole.
                denominator = (denominator != Denominator.Denominator1DP 
                    && denominator != Denominator.DenominatorHalf)
                    ? cahedDenominator[(int)denominator - 1] 
                : Denominator.DenominatorWhole;
            } else {
                if (Denominator.DenominatorX1E9 == denominator) {
                    // Out of range, will not scale lower
                    throw new MiddlewareException(StatusCode.StatusCodeOutOfRange);
                }
                // Below whole, the scale moves through the multipliers ×10, ×100, … up to ×10^9.
                // Past that point nothing coarser exists, so it throws.
                denominator = (0 != denominator) 
                    ? cahedDenominator[(int)denominator + 1] 
                    : Denominator.DenominatorX1E1;
            }
            return denominator;
        }

        /// <summary>
        /// Gets the lowest common denominator of two denominators. 
        /// </summary>
        /// <param name="firstDenominator">The first denominator.</param>
        /// <param name="secondDenominator">The second denominator.</param>
        /// <returns>Returns the common Denominator of two values.</returns>
        private Denominator GetLowestCommonDenominator(Denominator firstDenominator, Denominator secondDenominator) {
            if (firstDenominator == secondDenominator) {
                return firstDenominator;
            }
            if (Denominator.DenominatorUndefined == firstDenominator) {
                return secondDenominator;
            }
            if (Denominator.DenominatorUndefined == secondDenominator) {
                return firstDenominator;
            }
            if (Denominator.DenominatorCabinet == firstDenominator) {
                return secondDenominator;
            }
            if (Denominator.DenominatorCabinet == secondDenominator) {
                return firstDenominator;
            }
            DenominatorType firstDt = denominatorTypeList[(int)firstDenominator];
            DenominatorType secondDt = denominatorTypeList[(int)secondDenominator];
            if (firstDt.IsMultiplier()) {
                if (secondDt.IsMultiplier()) {
                    // Multiple Multiplier
                    if (firstDt.Multiplier > secondDt.Multiplier) {
                        return secondDenominator;
                    }
                    return firstDenominator;
                }
                // LHS Multiplier, RHS Divisor
                return secondDenominator;
            }
            if (secondDt.IsMultiplier()) {
                // LHS Divisor, RHS Multiplier
                return firstDenominator;
            }
            if (firstDt.IsDivisorDecimal()) {
                if (secondDt.IsDivisorDecimal()) {
                    // LHS Decimal, RHS Decimal
                    if (firstDt.Divisor < secondDt.Divisor) {
                        return secondDenominator;
                    }
                    return firstDenominator;
                }
                // LHS Decimal, RHS Binary
                if (firstDt.DecimalPlaces >= secondDt.DecimalPlaces) {
                    return firstDenominator;
                }
                Denominator dn = Denominator.DenominatorWhole;
                try {
                    dn = GetDenominatorByDecimalPlaces(secondDt.DecimalPlaces);
                } catch (MiddlewareException me) {
                    LoggerHelper.TraceError(me.ToString());
                }
                return dn;
            }
            if (secondDt.IsDivisorDecimal()) {
                // LHS Binary, RHS Decimal
                if (secondDt.DecimalPlaces >= firstDt.DecimalPlaces) {
                    return secondDenominator;
                }
                Denominator dn = Denominator.DenominatorWhole;
                try {
                    dn = GetDenominatorByDecimalPlaces(firstDt.DecimalPlaces);
                } catch (MiddlewareException me) {
                    LoggerHelper.TraceError(me.ToString());
                }
                return dn;
            }
            // LHS Binary, RHS Binary
            if (firstDt.Divisor < secondDt.Divisor) {
                return secondDenominator;
            }
            return firstDenominator;
        }

        private long DecrementNumerator(long numerator, long decrement) {
            if (0 != decrement) {
                if (numerator > 0) {
                    if (decrement < 0) {
                        if (numerator > (MaxNumerator + decrement)) {
                            throw new MiddlewareException(StatusCode.StatusCodeOutOfRange);
                        }
                    }
                } else if (numerator < 0) {
                    if (decrement > 0) {
                        if (numerator < (MaxNumerator + decrement)) {
                            throw new MiddlewareException(StatusCode.StatusCodeOutOfRange);
                        }
                    }
                }
                numerator = numerator - decrement;
            }
            return numerator;
        }

        /// <summary>
        /// Compresss this Rational to its lowest representation.
        /// </summary>
        public void Compress() {
            if (Initialized == false) {
                throw new MiddlewareException(StatusCode.StatusCodeNotInitialized);
            }
            
            DenominatorType dt = denominatorTypeList[(int)denominator];
            if (dt.IsDivisor()) {
                long divisorMultiplier = dt.IsDivisorBinary() ? 2 : 10;
                long performedShifts = 0;
                long divisor = dt.Divisor;
                // The value stays numerically unchanged. Only the numerator and the denominator
                // index shrink together, for example 250 at two decimal places becomes 25 at one
                // decimal place.
                while (divisor > 1 && 0 == numerator % divisorMultiplier) {
                    numerator = numerator / divisorMultiplier;
                    divisor = divisor / divisorMultiplier;
                    performedShifts++;
                }
                if (0 != performedShifts) {
                    denominator = divisor > 1 ? cahedDenominator[(int)denominator - performedShifts] :  0;
                }
            }
        }

        #region Constants

        /// <summary>
        /// The Zero Rational
        /// </summary>
        public static Rational Zero = new Rational(0);
        
        #endregion
	}
}
