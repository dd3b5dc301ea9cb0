#region Using directives

using System;
using BriroVio.Middleware.BrivaTec;
using BriroVio.Middleware.Misc;

#endregion

namespace BriroVio.Middleware.FieldTypes
{
    /// <summary>
    /// Signed integer field. The value is held as a long; the wire form uses the smallest of 1, 2,
    /// 4 or 8 bytes that holds it, little-endian.
    /// </summary>
    public class SInt : BaseFieldType, IComparable<SInt>, IComparable, IEquatable<SInt>
    {

        /// <summary>
        /// Type of this field.
        /// </summary>
        public new const FieldTypeEnum FieldType = FieldTypeEnum.FieldTypeSInt;

        /// <summary>
        /// Meaningful only while isInitialized is true; the type's default value of 0 is not the
        /// same as "set to 0".
        /// </summary>
        private long value;

        /// <summary>
        /// Value of the integer. If the value has not been set, use the
        /// Initialized property to determine whether the value has been
        /// initialized before using this property.
        /// </summary>
        public long Value
        {
            get { return value; }
            // Setting the value is what marks the field initialized, so even 0 counts as set.
            set { this.value = value; isInitialized = true; }
        }

        /// <summary>
        /// Default constructor.
        /// </summary>
        public SInt() : base()
        {
        }

        /// <summary>
        /// Primitive type constructor.
        /// </summary>
        /// <param name="value">The value of the field.</param>
        public SInt(long value)
        {
            // Goes through Set so that the field is marked initialized as well as given its value.
            Set(value);
        }

        /// <summary>
        /// Set the value of the field. 
        /// Call this method as an alternative to using the Value property setter. 
        /// Using the Value setter allows intellisense to tell you the parameter type you want. Using the Set method does not.
        /// Example:
        /// int myIntValue = 3;
        /// SInt mySInt = new SInt();
        /// mySInt.Value = myIntValue;
        /// </summary>
        /// <param name="value">The value of the field.</param>
        public void Set(long value)
        {
            this.value = value;
            isInitialized = true;
        }

        /// <summary>
        /// Gets the type of this field.
        /// </summary>
        public override FieldTypeEnum Type
        {
            get
            {
                return FieldTypeEnum.FieldTypeSInt;
            }
        }

        /// <summary>
        /// Middleware field type constructor.
        /// </summary>
        /// <param name="fieldType">The field containing the value of the object.</param>
        public SInt(IFieldType fieldType) : this()
        {
            // Copies both the value and the initialized state; Assign throws on a field of another
            // type.
            this.Assign(fieldType);
        }

        #region Comparison
        /// <summary>
        /// Returns the object's hash code. The hash code is based on the
        /// object's state.
        /// </summary>
        /// <returns>Object hash code</returns>
        public override int GetHashCode()
        {
            // Truncates to the low 32 bits, so values that differ only in the high bits share a
            // hash. An uninitialized field hashes like 0, which stays consistent with Equals
            // because the hash may collide but never disagrees.
            return (int)value;
        }

        /// <summary>
        /// Tests if the object equals the reference object.
        /// </summary>
        /// <param name="o">Object to be compared.</param>
        /// <returns>
        /// true - The object is equal to the reference object.
        /// false - The object is not equal to the reference object.
        /// </returns>
        public override bool Equals(Object o)
        {
            if (o == null) return false;
            // An exact type check rather than "is", so a subclass instance never equals a base
            // instance.
            if (o.GetType() != GetType()) return false;
            // Equality is defined by CompareTo, so two uninitialized fields are equal whatever
            // value they hold.
            return CompareTo((SInt)o) == 0;
        }

        public bool Equals(SInt other)
        {
            if (object.ReferenceEquals(other, null)) return false;
            return CompareTo(other) == 0;
        }

        /// <summary>
        /// A null left side is handled here; a null right side reaches Equals(SInt), which returns
        /// false.
        /// </summary>
        public static bool operator== (SInt lhs, SInt rhs)
        {
            // If both arguments are null then they're equal
            if (object.ReferenceEquals(lhs, null) && object.ReferenceEquals(rhs, null))
                return true;

            // If only one argument is null then they're not equal
            if (object.ReferenceEquals(lhs, null)) return false;
            return lhs.Equals(rhs);
        }

        public static bool operator!= (SInt lhs, SInt rhs)
        {
            return !(lhs == rhs);
        }

        /// <summary>
        /// Returns a value indicating the relative order of this instance and the reference instance.
        /// </summary>
        /// <param name="rhs">Reference SInt to be compared to this instance.</param>
        /// <returns>
        ///  A 32-bit signed integer that indicates the relative order of the objects being compared. 
        ///  The return value has these meanings: 
        ///   Less than zero - This instance precedes value.
        ///   Zero - This instance has the same position in the sort order as value.
        ///   Greater than zero - This instance follows value.
        /// </returns>
        public int CompareTo(SInt rhs)
        {
            int retVal = 0;

            // Uninitialized fields sort before initialized ones, and two uninitialized fields
            // compare equal. A null rhs throws here.
            if (!Initialized)
            {
                retVal = rhs.Initialized ? -1 : 0;
            }
            else if (!rhs.Initialized)
            {
                retVal = 1;
            }
            else
            {
                // Compares explicitly instead of subtracting, because subtracting longs could
                // overflow. For example, long.MaxValue - (-1) wraps to a negative number.
                retVal = (value > rhs.value) ? 1 : ((value < rhs.value) ? -1 : 0);
            }

            return retVal;
        }

        public int CompareTo(Object obj)
        {
            // Throws InvalidCastException for a non-SInt argument. A null argument passes the
            // cast, then fails in CompareTo(SInt).
            return CompareTo((SInt)obj);
        }
        #endregion // Comparison

        #region MessageBuilding
        /// <summary>
        /// Validates the length and the byte buffer from the message validator. This method has been
        /// optimized for MessageValidators containing byte[] messages.
        /// </summary>
        /// <param name="messageValidator">Message validator used to validate the field.</param>
        /// <param name="serializedBodyOffset">Offset of the serialized body.</param>
        /// <param name="serializedBodyLength">Length of the serialized body.</param>
        public static void ValidateSerializedLengthAndBody
            (
            MessageValidator messageValidator,
            ref int serializedBodyOffset,
            ref int serializedBodyLength)
        {
            // Reads the one-byte length prefix, which must lie between 1 and
            // MaxSignedIntegralBytes, then records where the body starts.
            serializedBodyLength = messageValidator.ValidateUnsignedBinaryIntegralByte(
                1, Sizeof.MaxSignedIntegralBytes, Endian.EndianLittle);

            serializedBodyOffset = messageValidator.Offset;
            // Only checks that the body bytes are present and moves past them; the value itself is
            // not decoded here.
            messageValidator.ValidateBytes(serializedBodyLength);
        }

        /// <summary>
        /// Deserialize the field from a string.
        /// </summary>
        /// <param name="messageValidator">Message validator containing the string.</param>
        public override void FromString(MessageValidator messageValidator)
        {
            // Parses the whole buffer as signed ASCII digits, so any trailing characters make
            // parsing fail.
            long aValue = messageValidator.ValidateSignedAsciiIntegralLong(messageValidator.Length);
            Value = aValue;
        }

        /// <summary>
        /// Help string for the "fromString" method.
        /// </summary>
        public override String GetFromStringFormat()
        {
            return "";
        }

        /// <summary>
        /// Returns a string representation of the object. 
        /// </summary>
        /// <returns>String representation of the object.</returns>
        public override String ToString()
        {
            return !Initialized ? "[NotInitialized]" : value.ToString();
        }

        /// <summary>
        /// Deserializes the length and body of the field from the message validator.
        /// </summary>
        /// <param name="messageValidator">Message validator containing the message.</param>
        /// <param name="maxSerializedBodyLength">Maximum serialized body length. Only use the default value if you don't want to validate against a specific length.</param>
        public override void DeserializeLengthAndBody(MessageValidator messageValidator, long maxSerializedBodyLength)
        {
            // Zero means "no body allowed", which can never be true for an integer, so it is
            // treated as an invalid argument.
            if (0 == maxSerializedBodyLength)
            {
                throw new MiddlewareException(StatusCode.StatusCodeInvalidParameter);
            }

            // The limit is cast to a byte. A value above 255, such as
            // MaxSerializedBodyLengthUndefined, would wrap to its low byte.
            int serializedBodyLength = messageValidator.ValidateUnsignedBinaryIntegralByte(
                1, (byte)maxSerializedBodyLength, Endian.EndianLittle);

            // The body is sign-extended from its length. For example, the single byte 0xFF reads
            // back as -1.
            long aValue = messageValidator.ValidateSignedBinaryIntegral(serializedBodyLength, Endian.EndianLittle);
            Value = aValue;
        }

        /// <summary>
        /// Deserializes the length and body of the field from the message validator. 
        /// This function is a convenience method for the DeserializeLengthAndBody(msgValidator, maxSerializedBodyLength) 
        /// with maxSerializedBodyLength = MaxSerializedBodyLengthUndefined.
        /// </summary>
        /// <param name="messageValidator">Message validator containing the message.</param>
        public override void DeserializeLengthAndBody(MessageValidator messageValidator)
        {
            DeserializeLengthAndBody(messageValidator, MaxSerializedBodyLengthUndefined);
        }

        /// <summary>
        /// Deserialize a field from a validated signed integer.
        /// </summary>
        /// <param name="messageValidator">Message validator that contains the signed integer.</param>
        /// <param name="maxSerializedBodyLength">Maximum serialized body length. Only use the default value if you don't want to validate the length.</param>
        public override void Deserialize(MessageValidator messageValidator, long maxSerializedBodyLength)
        {
            // Fixed-width form with no length prefix. The caller's length is the exact body width
            // and must lie between 1 and MaxSignedIntegralBytes.
            if ((0 == maxSerializedBodyLength) //mandatory length
                || (maxSerializedBodyLength > GetMaxSerializedBodyLength(Sizeof.MaxSignedIntegralBytes)))
            {
                throw new MiddlewareException(StatusCode.StatusCodeInvalidParameter);
            }

            long theValue = messageValidator.ValidateSignedBinaryIntegral(
                (int)maxSerializedBodyLength, Endian.EndianLittle);
            Value = theValue;
        }

        /// <summary>
        /// Calculates the maximum serialized body length.
        /// </summary>
        /// <param name="size">Compressed integer size.</param>
        /// <returns>The maximum serialized body length.</returns>
        private long GetMaxSerializedBodyLength(int size)
        {
            // There is no compression overhead, so the body length equals the integer byte count.
            return size;
        }

        /// <summary>
        /// Serialize the length and body of the field.
        /// </summary>
        /// <param name="messageBuilder">Message builder to be serialized into.</param>
        /// <param name="maxSerializedBodyLength">
        /// Maximum serialized body length. Max unsigned integer size is 8.
        /// Only use the default value if you don't need to validate length.
        /// </param>
        public void SerializeLengthAndBody(MessageBuilder messageBuilder, long maxSerializedBodyLength)
        {
            // An uninitialized field has no wire form, so the check fails before anything is
            // written to the builder.
            if (!Initialized)
            {
                throw new MiddlewareException(StatusCode.StatusCodeNotInitialized);
            }

            // For example, a value of 300 does not fit an sbyte but does fit an Int16, so the size
            // is 2 and the output is 0x02 followed by 0x2C 0x01.
            int compressedValueSize = GetCompressedValueSize();

            // Checked before any byte is appended, so a failure leaves the builder unchanged.
            if (compressedValueSize > maxSerializedBodyLength)
            {
                throw new MiddlewareException(StatusCode.StatusCodeInvalidParameter);
            }

            messageBuilder.AppendByte((byte)compressedValueSize, Endian.EndianLittle);
            // Writes only the low compressedValueSize bytes. The reader sign-extends them, which
            // gives back negative values correctly.
            messageBuilder.AppendUIntegral(this.value, compressedValueSize, Endian.EndianLittle);
        }

        public override void SerializeLengthAndBody(MessageBuilder messageBuilder)
        {
            SerializeLengthAndBody(messageBuilder, MaxSerializedBodyLengthUndefined);
        }

        /// <summary>
        /// Serialize an SInt.
        /// </summary>
        /// <param name="messageBuilder">Message builder to be serialized to.</param>
        /// <param name="maxSerializedBodyLength">
        /// Maximum serialized body length. Max unsigned integer size is 8.
        /// Only use the default value if you don't need to validate length.
        /// </param>
        public override void Serialize(MessageBuilder messageBuilder, long maxSerializedBodyLength)
        {
            if (!Initialized)
            {
                throw new MiddlewareException(StatusCode.StatusCodeNotInitialized);
            }

            int maxLengthAsInt = (int)maxSerializedBodyLength;
            // The fixed width must be no more than the maximum and at least the compressed size.
            // Otherwise the high bytes would be cut off and the value would not survive a round
            // trip.
            if ((maxSerializedBodyLength > GetMaxSerializedBodyLength(Sizeof.MaxSignedIntegralBytes))
                || (GetMaxSerializedLength(GetCompressedValueSize()) > maxLengthAsInt))
            {
                throw new MiddlewareException(StatusCode.StatusCodeInvalidParameter);
            }

            // Written at the caller's full width, not the compressed size, to match the reader in
            // Deserialize.
            messageBuilder.AppendUIntegral(this.value, maxLengthAsInt, Endian.EndianLittle);
        }

        #endregion // MessageBuilding

        /// <summary>
        /// Assigns another field to this field. Type of the fields must match.
        /// </summary>
        /// <param name="fieldType">Field to be copied.</param>
        public override void Assign(IFieldType fieldType)
        {
            // Uses the SInt == operator, which compares values rather than references. An
            // equal-valued field therefore returns early, which gives the same result as copying.
            if (this == fieldType)
            {
                return;
            }

            // A null fieldType throws NullReferenceException here.
            if (this.Type != fieldType.Type)
            {
                throw new MiddlewareException(StatusCode.StatusCodeMismatch);
            }

            SInt mySInt = (SInt)fieldType;
            if (mySInt.isInitialized)
            {
                Value = mySInt.value;
            }
            else
            {
                // Copying an uninitialized source leaves this field uninitialized too, instead of
                // storing a stale value.
                Reset();
            }
        }

        /// <summary>
        /// Get the serialized length.
        /// </summary>
        /// <returns>The serialized length.</returns>
        public override long GetSerializedLength()
        {
            if (!Initialized)
            {
                return 0;
            }
            // An initialized field never returns 0 here, because the compressed size is at least
            // 1.
            return GetMaxSerializedLength(GetCompressedValueSize());
        }

        /// <summary>
        /// Calculates the maximum serialized length of the field.
        /// </summary>
        /// <param name="size">Compressed integer size.</param>
        /// <returns>The maximum serialized length of the field.</returns>
        private long GetMaxSerializedLength(int size)
        {
            return GetMaxSerializedBodyLength(size);
        }

        /// <summary>
        /// Returns the size of the value when it is compressed to possible sizes of either 1, 2, 4, or 8.
        /// </summary>
        /// <returns>Size of the value.</returns>
        public int GetCompressedValueSize()
        {
            // Picks the smallest signed width that holds the value. For example, -128 gives 1, 128
            // gives 2, 40000 gives 4 and 3000000000 gives 8.
            if (value >= sbyte.MinValue && value <= sbyte.MaxValue)
            {
                return 1;
            }
            if (value >= Int16.MinValue && value <= Int16.MaxValue)
            {
                return 2;
            }
            if (value >= Int32.MinValue && value <= Int32.MaxValue)
            {
                return 4;
            }
            return 8;
        }
    }
}
