using BriroVio.Middleware.BrivaTec;

namespace BriroVio.Middleware.FieldTypes
{
    /// <summary>
    /// A FieldType that has a non-negative long value.
    /// </summary>
    public class UInt : BaseFieldType, global::System.IComparable<UInt>, global::System.IComparable, global::System.IEquatable<UInt>
    {
        /// <summary>
        /// The subclass field type.
        /// </summary>
        public const FieldTypeEnum FieldType = FieldTypeEnum.FieldTypeUInt;
        
        /// <summary>
        /// The non-negative long value.
        /// </summary>
        private long value;
        
        /// <summary>
        /// Gets or sets the non-negative value.
        /// </summary>
        public long Value
        {
            get => value;
            set
            {
                this.value = value;
                isInitialized = true;
            }
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="UInt"/> class.
        /// </summary>
        public UInt()
        {
        }
        
        public override FieldTypeEnum Type => FieldTypeEnum.FieldTypeUInt;

        /// <summary>
        /// Initializes a new instance of the <see cref="UInt"/> class.
        /// </summary>
        /// <param name="fieldType">An <see cref="IFieldType"/> to copy.</param>
        public UInt(IFieldType fieldType) : this()
        {
            Assign(fieldType);
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="UInt"/> class.
        /// </summary>
        /// <param name="value">The non-negative long value.</param>
        public UInt(long value)
        {
            Set(value);
        }

        /// <summary>
        /// Sets this instance value to the specified non-negative value.
        /// </summary>
        /// <exception cref="MiddlewareException">
        /// Thrown when <paramref name="value"/> is negative.
        /// </exception>
        /// <param name="value">The non-negative value.</param>
        public void Set(long value)
        {
            if (value < 0)
            {
                throw new MiddlewareException(StatusCode.StatusCodeInvalidParameter);
            }

            this.value = value;
            isInitialized = true;
        }

        /// <summary>
        /// Gets a hash code for this instance.
        /// </summary>
        /// <returns>The hash code.</returns>
        public override int GetHashCode()
        {
            return (int)value;
        }

        /// <summary>
        /// Determines whether this instance is equal to an object.
        /// </summary>
        /// <param name="o">An object.</param>
        /// <returns>Whether this instance is equal to the object.</returns>
        public override bool Equals(object o)
        {
            if (null == o)
            {
                return false;
            }

            if (o.GetType() != GetType())
            {
                return false;
            }

            return CompareTo((UInt)o) == 0;
        }

        /// <summary>
        /// Determines whether two <see cref="UInt"/> s are equal.
        /// </summary>
        /// <returns>Whether the objects ore equal.</returns>
        /// <param name="other">To.</param>
        public bool Equals(UInt other)
        {
            if (ReferenceEquals(other, null))
            {
                return false;
            }

            return CompareTo(other) == 0;
        }

        /// <summary>
        /// Determines whether two <see cref="UInt"/> s are equal.
        /// </summary>
        /// <param name="lhs">A <see cref="UInt"/>.</param>
        /// <param name="rhs">Another <see cref="UInt"/>.</param>
        /// <returns>Whether the objects ore equal.</returns>
        public static bool operator ==(UInt lhs, UInt rhs)
        {
            if (ReferenceEquals(lhs, null) && ReferenceEquals(rhs, null))
            {
                return true;
            }
            if (ReferenceEquals(lhs, null))
            {
                return false;
            }

            return lhs.Equals(rhs);
        }

        /// <summary>
        /// Determines whether two <see cref="UInt"/> s are not equal.
        /// </summary>
        /// <param name="lhs">A <see cref="UInt"/>.</param>
        /// <param name="rhs">Another <see cref="UInt"/>.</param>
        /// <returns>Whether the objects ore not equal.</returns>
        public static bool operator !=(UInt lhs, UInt rhs)
        {
            return !(lhs == rhs);
        }

        /// <summary>
        /// Compares an instance to another <see cref="UInt"/>.
        /// </summary>
        /// <param name="rhs">Another <see cref="UInt"/>.</param>
        /// <returns>The comparison result.</returns>
        public int CompareTo(UInt rhs)
        {
            var result = 0;

            if (!Initialized)
            {
                result = rhs.Initialized ? -1 : 0;
            }
            else if (!rhs.Initialized)
            {
                result = 1;
            }
            else
            {
                result = (value > rhs.value) ? 1 : ((value < rhs.value) ? -1 : 0);
            }

            return result;
        }

        /// <summary>
        /// Compares an instance to another <see cref="UInt"/>.
        /// </summary>
        /// <param name="obj">An <see cref="object"/>.</param>
        /// <returns>The comparison result.</returns>
        public int CompareTo(object obj)
        {
            return CompareTo((UInt)obj);
        }

        /// <summary>
        /// Validates the next serialized length and body within a buffer and
        /// gets its location and length.
        /// </summary>
        /// <exception cref="MessageException">
        /// Thrown when the next length and body is invalid.
        /// </exception>
        /// <exception cref="MiddlewareException">
        /// Thrown when <paramref name="messageValidator"/> 's offset is not
        /// initialized.
        /// </exception>
        /// <param name="messageValidator">The validator.</param>
        /// <param name="serializedBodyOffset">(out) The body offset.</param>
        /// <param name="serializedBodyLength">(out) The body length.</param>
        public static void ValidateSerializedLengthAndBody(
            MessageValidator messageValidator, ref int serializedBodyOffset, ref int serializedBodyLength)
        {
            var length = messageValidator.ValidateUnsignedBinaryIntegralByte(
                1, 8, Endian.EndianLittle);

            serializedBodyLength = length;
            serializedBodyOffset = messageValidator.Offset;
            messageValidator.ValidateBytes(length);
        }

        /// <summary>
        /// Gets a string representation of this instance.
        /// </summary>
        /// <returns>The string value.</returns>
        public override string ToString()
        {
            if (!Initialized)
            {
                return "[NotInitialized]";
            }

            return value.ToString();
        }

        /// <summary>
        /// Recreates this instance from its <see cref="string"/> representation.
        /// </summary>
        /// <param name="messageValidator">The validator holding the <see cref="string"/> representation.</param>
        public override void FromString(MessageValidator messageValidator)
        {
            var value = (long)messageValidator.ValidateUnsignedAsciiIntegralLong(messageValidator.Length);

            Value = value;
        }

        /// <summary>
        /// Gets the format of <see cref="FromString"/>.
        /// </summary>
        /// <returns>The format.</returns>
        public override string GetFromStringFormat()
        {
            return "";
        }

        /// <summary>
        /// Recreates this instance from its serialized form.
        /// </summary>
        /// <param name="messageValidator">The validator.</param>
        /// <param name="maxSerializedBodyLength">The maximum body length.</param>
        public override void DeserializeLengthAndBody(
            MessageValidator messageValidator, long maxSerializedBodyLength)
        {
            if (0 == maxSerializedBodyLength)
            {
                // NOTE: Must be at least one byte since
                // MaxSerializedBodyLengthUndefined is reserved.
                throw new MiddlewareException(StatusCode.StatusCodeInvalidParameter);
            }

            var length = messageValidator.ValidateUnsignedBinaryIntegralByte(1, (byte)maxSerializedBodyLength, Endian.EndianLittle);
            var value = (long)messageValidator.ValidateUnsignedBinaryIntegral(length, Endian.EndianLittle);

            Value = value;
        }

        /// <summary>
        /// Recreates this instance from its serialized form.
        /// </summary>
        /// <param name="messageValidator">The validator.</param>
        public override void DeserializeLengthAndBody(MessageValidator messageValidator)
        {
            DeserializeLengthAndBody(messageValidator, MaxSerializedBodyLengthUndefined);
        }

        /// <summary>
        /// Recreates this instance from its serialized form.
        /// </summary>
        /// <param name="messageValidator">The validator.</param>
        /// <param name="maxSerializedBodyLength">The maximum body length.</param>
        public override void Deserialize(MessageValidator messageValidator, long maxSerializedBodyLength)
        {
            if (0 == maxSerializedBodyLength || maxSerializedBodyLength > GetMaxSerializedBodyLength(8))
            {
                throw new MiddlewareException(StatusCode.StatusCodeInvalidParameter);
            }

            var value = (long)messageValidator.ValidateUnsignedBinaryIntegral((int)maxSerializedBodyLength, Endian.EndianLittle);

            Value = value;
        }

        /// <summary>
        /// Serializes this instance with length into a buffer.
        /// </summary>
        /// <exception cref="MiddlewareException">
        /// Thrown when this instance is uninitialized, or when
        /// <paramref name="maxSerializedBodyLength"/> is invalid.
        /// </exception>
        /// <param name="messageBuilder">The builder.</param>
        /// <param name="maxSerializedBodyLength">The maximum body length.</param>
        public void SerializeLengthAndBody(MessageBuilder messageBuilder, long maxSerializedBodyLength)
        {
            if (!Initialized)
            {
                throw new MiddlewareException(StatusCode.StatusCodeNotInitialized);
            }

            var compressedValueSize = GetCompressedValueSize();
            if (compressedValueSize > maxSerializedBodyLength)
            {
                throw new MiddlewareException(StatusCode.StatusCodeInvalidParameter);
            }

            messageBuilder.AppendByte((byte)compressedValueSize, Endian.EndianLittle);
            messageBuilder.AppendUIntegral(value, compressedValueSize, Endian.EndianLittle);
        }

        /// <summary>
        /// Serializes this instance with length into a buffer.
        /// </summary>
        /// <param name="messageBuilder">The builder.</param>
        public override void SerializeLengthAndBody(MessageBuilder messageBuilder)
        {
            SerializeLengthAndBody(messageBuilder, MaxSerializedBodyLengthUndefined);
        }

        /// <summary>
        /// Serializes this instance with length into a buffer.
        /// </summary>
        /// <exception cref="MiddlewareException">
        /// Thrown when this instance is uninitialized, or when
        /// <paramref name="maxSerializedBodyLength"/> is invalid.
        /// </exception>
        /// <param name="messageBuilder">The builder.</param>
        /// <param name="maxSerializedBodyLength">The maximum body length.</param>
        public override void Serialize(MessageBuilder messageBuilder, long maxSerializedBodyLength)
        {
            if (!Initialized)
            {
                throw new MiddlewareException(StatusCode.StatusCodeNotInitialized);
            }

            var length = (int)maxSerializedBodyLength;
            if (maxSerializedBodyLength > GetMaxSerializedBodyLength(8)
                || GetMaxSerializedBodyLength(GetCompressedValueSize()) > length)
            {
                throw new MiddlewareException(StatusCode.StatusCodeInvalidParameter);
            }

            messageBuilder.AppendUIntegral(value, length, Endian.EndianLittle);
        }

        /// <summary>
        /// Assigns this instance to a source <see cref="IFieldType"/>.
        /// <para />
        /// Source must have same type as this instance.
        /// </summary>
        /// <exception cref="MiddlewareException">
        /// Thrown when <paramref name="fieldType"/> has a different type
        /// than this instance.
        /// </exception>
        /// <param name="fieldType">The <see cref="IFieldType"/> to copy.</param>
        public override void Assign(IFieldType fieldType)
        {
            if (ReferenceEquals(fieldType, this))
            {
                return;
            }

            if (GetType() != fieldType.GetType())
            {
                throw new MiddlewareException(StatusCode.StatusCodeMismatch);
            }

            var fromValueInstance = (UInt)fieldType;

            if (fromValueInstance.isInitialized)
            {
                Value = fromValueInstance.value;
            }
            else
            {
                Reset();
            }
        }

        /// <summary>
        /// Gets maximum serialized length (with size) for this type.
        /// </summary>
        /// <param name="size">The size in bytes.</param>
        /// <returns>The maximum serialized body length.</returns>
        private long GetMaxSerializedBodyLength(int size)
        {
            return size;
        }

        /// <summary>
        /// Gets the actual serialized length.
        /// </summary>
        /// <returns>The actual length.</returns>
        public override long GetSerializedLength()
        {
            if (!Initialized)
            {
                return 0;
            }

            return GetMaxSerializedLength(GetCompressedValueSize());
        }

        /// <summary>
        /// Gets maximum serialized length (with size) for this type.
        /// </summary>
        /// <param name="size">The size in bytes.</param>
        /// <returns>The maximum serialized length.</returns>
        private long GetMaxSerializedLength(int size)
        {
            return GetMaxSerializedBodyLength(size);
        }

        /// <summary>
        /// Gets the number of minimum bytes required to represent the unsigned
        /// integral <see cref="Value"/> value.
        /// </summary>
        /// <returns>Number of bytes required to represent the value.</returns>
        public int GetCompressedValueSize()
        {
            if (value <= 255)
            {
                return 1;
            }

            if (value <= 65535)
            {
                return 2;
            }

            if (value <= MaxSerializedBodyLengthUndefined)
            {
                return 4;
            }

            return 8;
        }
    }
}
