#region Using directives

using System;
using BriroVio.Middleware.BrivaTec;
using BriroVio.Middleware.Misc;

#endregion

namespace BriroVio.Middleware.FieldTypes
{
    /// <summary>
    /// Short byte text of 1 to 255 bytes, written as a one-byte length prefix followed by the body.
    /// </summary>
    public class TextString : BaseFieldType, IComparable<TextString>, IComparable, IEquatable<TextString>
    {
        /// <summary>
        /// Type of this field.
        /// </summary>
        public new const FieldTypeEnum FieldType = FieldTypeEnum.FieldTypeTextString;

        /// <summary>
        /// Initial buffer capacity; it is enough for many short texts without growing.
        /// </summary>
        private const int ReservedBufferSize = 32;

        private int size;

        /// <summary>
        /// Size of the text. If the text has not been set, use the Initialized property
        /// to determine whether the text has been initialized before using this property.
        /// </summary>
        public int Size
        {
            get { return size; }
        }

        /// <summary>
        /// Bounded by the buffer capacity, not by size, so bytes past the text can be read.
        /// </summary>
        public byte this[int index]
        {
            get { return data[index]; }
        }

        /// <summary>
        /// Gets the type of this field.
        /// </summary>
        public override FieldTypeEnum Type
        {
            get
            {
                return FieldTypeEnum.FieldTypeTextString;
            }
        }

        /// <summary>
        /// Only the first size bytes hold the text.
        /// </summary>
        private byte[] data = new byte[ReservedBufferSize];

        /// <summary>
        /// Default constructor.
        /// </summary>
        public TextString() : base()
        {
        }

        /// <summary>
        /// Middleware field type constructor.
        /// </summary>
        /// <param name="fieldType">The field containing the value of the object.</param>
        public TextString(IFieldType fieldType) : this()
        {
            Assign(fieldType);
        }

        /// <summary>
        /// Construct a TextString from a C# string.
        /// </summary>
        /// <param name="name">The name to use to initialize this field.</param>
        public TextString(string name) 
            : this()
        {
            // The UTF-8 byte count, not the character count, must fall in 1 to 255 for the text to
            // be serialized. An empty string throws in Set, and a null name throws in GetBytes.
            byte[] nameBytes = global::System.Text.Encoding.UTF8.GetBytes(name);
            Set(nameBytes, 0, nameBytes.Length);
        }

        #region Comparison
        /// <summary>
        /// Returns the object's hash code. The hash code is based on the object's state.
        /// </summary>
        /// <returns> Object hash code </returns>
        public override int GetHashCode()
        {
            // Uses only the first size bytes, so equal content always gives equal hashes.
            if (!Initialized || data == null)
            {
                return 0;
            }
            return ByteUtils.GetHashCode(data, size);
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
            if (o.GetType() != GetType()) return false;
            return CompareTo((TextString)o) == 0;
        }

        public bool Equals(TextString other)
        {
            if (object.ReferenceEquals(other, null)) return false;
            return CompareTo(other) == 0;
        }

        public static bool operator== (TextString lhs, TextString rhs)
        {
            // If both arguments are null then they're equal
            if (object.ReferenceEquals(lhs, null) && object.ReferenceEquals(rhs, null))
                return true;

            // If only one argument is null then they're not equal
            if (object.ReferenceEquals(lhs, null))
                return false;

            return lhs.Equals(rhs);
        }

        public static bool operator!= (TextString lhs, TextString rhs)
        {
            return !(lhs == rhs);
        }
        #endregion // Comparison

        /// <summary>
        /// Initializes the text.
        /// </summary>
        /// <param name="message">Byte array containing the text.</param>
        /// <param name="offset">Offset of the text.</param>
        /// <param name="size">Size of the text.</param>
        public void Set(byte[] message, int offset, int size)
        {
            // Empty text is rejected, matching the wire minimum of 1. Set does not apply the 255
            // upper limit.
            if (size == 0)
            {
                throw new MiddlewareException(StatusCode.StatusCodeInvalidParameter);
            }

            if (size > Math.Max(this.data.Length, ReservedBufferSize))
            {
                // Grow the buffer, align to a word boundary (multiple of four), and give some extra space.
                int alignedNewSize = 4 * ((Math.Max(this.data.Length + (this.data.Length / 2), size) - 1) / 4 + 1);
                this.data = new byte[alignedNewSize];
            }
            Array.Copy(message, offset, this.data, 0, size);
            this.size = size;
            this.isInitialized = true;
        }

        /// <summary>
        /// Returns a value indicating the relative order of this instance and the reference instance.
        /// </summary>
        /// <param name="rhs">Reference TextString to be compared to this instance.</param>
        /// <returns>
        ///  A 32-bit signed integer that indicates the relative order of the objects being compared. 
        ///  The return value has these meanings: 
        ///   Less than zero - This instance precedes value.
        ///   Zero - This instance has the same position in the sort order as value.
        ///   Greater than zero - This instance follows value.
        /// </returns>
        public int CompareTo(TextString rhs)
        {
            int retVal = 0;

            // Uninitialized fields sort first. A null rhs throws.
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
                retVal = ByteUtils.Compare(data, size, rhs.data, rhs.size);
            }

            return retVal;
        }

        public int CompareTo(Object obj)
        {
            return CompareTo((TextString)obj);
        }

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
            // The one-byte prefix must be 1 to 255. It is little-endian, unlike TextArray, though
            // for a single byte the order makes no difference.
            serializedBodyLength = messageValidator.ValidateUnsignedBinaryIntegralByte(1, 255, Endian.EndianLittle);

            serializedBodyOffset = messageValidator.Offset;
            messageValidator.ValidateBytes(serializedBodyLength);
        }

        /// <summary>
        /// Returns the text String value the TextString is initialized to.
        /// If the TextString hasn't been initialized, it will return "[NoInitialized]".
        /// </summary>
        /// <returns>Text string of the text array is initialized, "[NotInitialized]" otherwise.</returns>
        public override String ToString()
        {
            return !Initialized ? "[NotInitialized]" : global::System.Text.Encoding.UTF8.GetString(data, 0, this.size);
        }

        /// <summary>
        /// Deserialize the field from a string.
        /// </summary>
        /// <param name="messageValidator">Message validator containing the string.</param>
        public override void FromString(MessageValidator messageValidator)
        {
            // Takes the whole validator buffer from offset 0, and any length above 255 is accepted
            // here.
            Set(messageValidator.Message, 0, messageValidator.Length);
        }

        /// <summary>
        /// Help string for the "fromString()" method.
        /// </summary>
        public override String GetFromStringFormat()
        {
            return "";
        }

        /// <summary>
        /// Deserializes the length and text from the message validator.
        /// </summary>
        /// <param name="messageValidator">Message validator containing the message.</param>
        /// <param name="maxSerializedBodyLength">Maximum serialized body length. Only use the default value has the expected length.</param>
        public override void DeserializeLengthAndBody(MessageValidator messageValidator, long maxSerializedBodyLength)
        {
            // The limit is truncated to a byte. MaxSerializedBodyLengthUndefined therefore wraps
            // to its low byte rather than meaning "no limit".
            int serializedBodyLength = messageValidator.ValidateUnsignedBinaryIntegralByte(
                1, (byte)maxSerializedBodyLength, Endian.EndianLittle);

            int serializedBodyOffset = messageValidator.ValidateBytes(serializedBodyLength);

            Set(messageValidator.Message, serializedBodyOffset, serializedBodyLength);
        }

        /// <summary>
        /// Deserializes the length and text from the message validator. 
        /// This function is a convenience method for the DeserializeLengthAndText(msgValidator, maxSerializedBodyLength)
        /// with maxSerializedLenghth = MaxSerializedBodyLengthUndefined.
        /// </summary>
        /// <param name="messageValidator">Message validator containing the message.</param>
        public override void DeserializeLengthAndBody(MessageValidator messageValidator)
        {
            DeserializeLengthAndBody(messageValidator, MaxSerializedBodyLengthUndefined);
        }

        /// <summary>
        /// Deserialize a field from a validated unsigned one byte text.
        /// </summary>
        /// <param name="messageValidator">Message validator that contains the text.</param>
        /// <param name="maxSerializedBodyLength">Maximum serialized body length. Only use the default value if you don't want to validate the length.</param>
        public override void Deserialize(MessageValidator messageValidator, long maxSerializedBodyLength)
        {
            // Unlike TextArray.Deserialize, this also reads a length prefix, so both methods read
            // the same wire layout.
            int serializedBodyLength = messageValidator.ValidateUnsignedBinaryIntegralByte(
                1, (byte)maxSerializedBodyLength, Endian.EndianLittle);

            int serializedBodyOffset = messageValidator.ValidateBytes(serializedBodyLength);

            Set(messageValidator.Message, serializedBodyOffset, serializedBodyLength);
        }

        /// <summary>
        /// Deserialize the length and body from the provided serialized body.
        /// </summary>
        /// <param name="serializedBody">Serialized body.</param>
        public void DeserializeBody(byte[] serializedBody, int serializedBodyOffset, int serializedBodyLength)
        {
            int size = 0;
            int offset = 0;
            // Only checks that the length is 1 to 255; the bytes are taken from
            // serializedBodyOffset without a prefix.
            DeserializeBody(serializedBody, serializedBodyLength, ref offset, ref size);
            Set(serializedBody, offset + serializedBodyOffset, size);
        }

        private void DeserializeBody(byte[] serializedBody, int serializedBodyLength, ref int offset, ref int size)
        {
            if (!IsValidSerializedBodyLength(serializedBodyLength))
            {
                throw new MiddlewareException(StatusCode.StatusCodeInvalidParameter);
            }

            offset = 0;
            size = serializedBodyLength;
        }

        private bool IsValidSerializedBodyLength(int serializedBodyLength)
        {
            // Must be gt 0 and le to one byte length.
            return ((serializedBodyLength > 0) && (serializedBodyLength <= 255));
        }

        /// <summary>
        /// Serialize the length and the text.
        /// </summary>
        /// <param name="messageBuilder">Message builder to be serialized into.</param>
        public override void SerializeLengthAndBody(MessageBuilder messageBuilder)
        {
            SerializeLengthAndBody(messageBuilder, MaxSerializedBodyLengthUndefined);
        }

        /// <summary>
        /// Serialize the length and the text.
        /// </summary>
        /// <param name="messageBuilder">Message builder to be serialized to.</param>
        /// <param name="maxSerializedBodyLength">Maximum serialized body length. Only use the
        /// default value if you don't need to validate length.</param>
        public void SerializeLengthAndBody(MessageBuilder messageBuilder, long maxSerializedBodyLength)
        {
            if (!Initialized)
            {
                throw new MiddlewareException(StatusCode.StatusCodeNotInitialized);
            }

            SerializeLengthAndBody(messageBuilder, maxSerializedBodyLength, this.data, this.size);
        }

        private void SerializeLengthAndBody(MessageBuilder messageBuilder, long maxSerializedBodyLength, byte[] data, int size)
        {
            // Invoke the serialize method.
            Serialize(messageBuilder, maxSerializedBodyLength, data, size);
        }

        /// <summary>
        /// Serialize the text.
        /// </summary>
        /// <param name="messageBuilder">Message builder to be serialized to.</param>
        /// <param name="maxSerializedBodyLength">Maximum serialized body length. Only use the
        /// default value if you don't need to validate length.</param>
        public override void Serialize(MessageBuilder messageBuilder, long maxSerializedBodyLength)
        {
            if (!Initialized)
            {
                throw new MiddlewareException(StatusCode.StatusCodeNotInitialized);
            }

            Serialize(messageBuilder, maxSerializedBodyLength, this.data, this.size);
        }

        private void Serialize(MessageBuilder messageBuilder, long maxSerializedBodyLength, byte[] data, int size)
        {   // serializedBodyLength must be available in 8-bit integer
            long serializedBodyLength = GetMaxSerializedBodyLength(size);
            // A failed length check is reported as NotInitialized rather than InvalidParameter.
            // Note that maxSerializedBodyLength is compared as an upper bound here.
            if (size == 0
                || serializedBodyLength > 255
                || serializedBodyLength > maxSerializedBodyLength)
            {
                throw new MiddlewareException(StatusCode.StatusCodeNotInitialized);
            }

            // A single length byte; the check above guarantees the cast keeps the value.
            messageBuilder.AppendByte((byte)serializedBodyLength, Endian.EndianLittle);

            messageBuilder.AppendBytes(data, 0, size);
        }
        #endregion // MessageBuilding

        /// <summary>
        /// Assigns another field to this field. Type of the fields must match.
        /// </summary>
        /// <param name="fieldType">Field to be copied.</param>
        public override void Assign(IFieldType fieldType)
        {
            if (this == fieldType)
            {
                return;
            }

            if (GetType() != fieldType.GetType())
            {
                throw new MiddlewareException(StatusCode.StatusCodeMismatch);
            }

            TextString myText = (TextString)fieldType;

            // Copies the initialized flag, size and a separate buffer, so an uninitialized source
            // makes this one uninitialized too.
            this.isInitialized = myText.isInitialized;
            this.size = myText.size;
            this.data = new byte[myText.data.Length];
            Array.Copy(myText.data, 0, this.data, 0, this.data.Length);
        }

        /// <summary>
        /// Gets the serialized length of the text.
        /// </summary>
        /// <returns>The serialized length of the text.</returns>
        public override long GetSerializedLength()
        {
            if (!Initialized)
            {
                return 0;
            }
            return GetMaxSerializedLength(size);
        }

        /// <summary>
        /// Calculates the maximum serialized length of the text.
        /// </summary>
        /// <param name="size">Size of the text.</param>
        /// <returns>The maximum serialized length of the text.</returns>
        public long GetMaxSerializedLength(long size)
        {
            // Length byte, plus maximum serialized body length.
            return 1 + GetMaxSerializedBodyLength(size);
        }

        /// <summary>
        /// Calculates the maximum serialized body length.
        /// </summary>
        public long GetMaxSerializedBodyLength(long size)
        {
            // No compression. Return the text size.
            return size;
        }
    }
}
