#region Using directives

using System;
using BriroVio.Middleware.BrivaTec;
using BriroVio.Middleware.Misc;
#endregion

namespace BriroVio.Middleware.FieldTypes
{
    /// <summary>
    /// Byte text of any non-zero length. The length prefix is big-endian, takes 1, 2 or 4 bytes,
    /// and is flagged by its top bits.
    /// </summary>
    public class TextArray : BaseFieldType, IComparable<TextArray>, IComparable, IEquatable<TextArray>
    {
        /// <summary>
        /// Type of this field.
        /// </summary>
        public new const FieldTypeEnum FieldType = FieldTypeEnum.FieldTypeTextArray;

        #region BitMapFields
        /// <summary>
        /// UnknownLengthBitmap BitFields.
        /// </summary>
        private static class UnknownLengthBitmap
        {
            /// <summary>
            /// Bits 6 and 7 of the first length byte choose the prefix form. Bit 7 clear means a
            /// one-byte length of 0 to 127. Bit 7 set with bit 6 clear means two bytes. Both set
            /// means four bytes.
            /// </summary>
            public static readonly BitField isFourByteLength = new BitField(6, 1);
            public static readonly BitField isMultiByteLength = new BitField(isFourByteLength.OffsetPlusLength, 1);
        }

        /// <summary>
        /// OneByteLengthBitmap BitFields.
        /// </summary>
        private static class OneByteLengthBitmap
        {
            /// <summary>
            /// One-byte form: 7 length bits, with bit 7 clear.
            /// </summary>
            public static readonly BitField length = new BitField(0, 7);
            public static readonly BitField isMultiByteLength = new BitField(length.OffsetPlusLength, 1);
        }

        /// <summary>
        /// TwoByteLengthBitmap BitFields.
        /// </summary>
        private static class TwoByteLengthBitmap
        {
            /// <summary>
            /// Two-byte form: 14 length bits, so up to 16383. The 2-bit flag field is set to 1,
            /// which puts a 1 in bit 15 and a 0 in bit 14.
            /// </summary>
            public static readonly BitField length = new BitField(0, 14);
            public static readonly BitField isFourByteLength = new BitField(length.OffsetPlusLength, 1);
            public static readonly BitField isMultiByteLength = new BitField(isFourByteLength.OffsetPlusLength, 2);
        }

        /// <summary>
        /// FourByteLengthBitmap BitFields.
        /// </summary>
        private static class FourByteLengthBitmap
        {
            /// <summary>
            /// Four-byte form: 30 length bits, so up to about 1.07e9, with bits 30 and 31 both set.
            /// </summary>
            public static readonly BitField length = new BitField(0, 30);
            public static readonly BitField isFourByteLength = new BitField(length.OffsetPlusLength, 1);
            public static readonly BitField isMultiByteLength = new BitField(isFourByteLength.OffsetPlusLength, 1);
        }
        #endregion

        /// <summary>
        /// Initial capacity of the buffer. Set grows it only when the text is longer than this.
        /// </summary>
        private const int ReservedBufferSize = 32;

        private int size;
        /// <summary>
        /// The buffer can be larger than the text; only the first size bytes hold content.
        /// </summary>
        private byte[] data = new byte[ReservedBufferSize];

        /// <summary>
        /// Default constructor.
        /// </summary>
        public TextArray() : base()
        {
        }

        /// <summary>
        /// Size of the text. If the text has not been set, use the Initialized property
        /// to determine whether the text has been initialized before using this property.
        /// </summary>
        public int Size
        {
            get { return size; }
        }

        /// <summary>
        /// The index is checked only against the buffer capacity, so indices from size up to the
        /// capacity return leftover bytes.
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
                return FieldTypeEnum.FieldTypeTextArray;
            }
        }

        /// <summary>
        /// Middleware field type constructor.
        /// </summary>
        /// <param name="fieldType">The field containing the value of the object.</param>
        public TextArray(IFieldType fieldType) : this()
        {
            Assign(fieldType);
        }

        #region Comparison
        /// <summary>
        /// Returns the object's hash code. The hash code is based on the
        /// object's state.
        /// </summary>
        /// <returns>Object hash code</returns>
        public override int GetHashCode()
        {
            // Hashes only the used bytes, so leftover buffer bytes and capacity do not matter.
            if (!Initialized)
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
            return CompareTo((TextArray)o) == 0;
        }

        public bool Equals(TextArray other)
        {
            if (object.ReferenceEquals(other, null)) return false;
            return CompareTo(other) == 0;
        }

        public static bool operator== (TextArray lhs, TextArray rhs)
        {
            // If both arguments are null then they're equal
            if (object.ReferenceEquals(lhs, null) && object.ReferenceEquals(rhs, null))
                return true;

            // If only one argument is null then they're not equal
            if (object.ReferenceEquals(lhs, null))
                return false;

            return lhs.Equals(rhs);
        }

        public static bool operator!= (TextArray lhs, TextArray rhs)
        {
            return !(lhs == rhs);
        }

        /// <summary>
        /// Returns a value indicating the relative order of this instance and the reference instance.
        /// </summary>
        /// <param name="rhs">Reference TextArray to be compared to this instance.</param>
        /// <returns>
        ///  A 32-bit signed integer that indicates the relative order of the objects being compared. 
        ///  The return value has these meanings: 
        ///   Less than zero - This instance precedes value.
        ///   Zero - This instance has the same position in the sort order as value.
        ///   Greater than zero - This instance follows value.
        /// </returns>
        public int CompareTo(TextArray rhs)
        {
            if (!Initialized)
            {
                return rhs.Initialized ? -1 : 0;
            }

            // As in SInt, uninitialized sorts first and two uninitialized fields compare equal. A
            // null rhs throws.
            if (!rhs.isInitialized)
            {
                return 1;
            }

            // Compares only the used bytes, so leftover buffer bytes past size never affect the
            // order.
            return ByteUtils.Compare(data, size, rhs.data, rhs.size);
        }

        public int CompareTo(Object obj)
        {
            return CompareTo((TextArray)obj);
        }
        #endregion // Comparison

        #region MessageBuilding

        /// <summary>
        /// Initializes the length and the text.
        /// </summary>
        /// <param name="message">Byte array containing the text.</param>
        /// <param name="offset">Offset of the text.</param>
        /// <param name="size">Size of the text.</param>
        public void Set(byte[] message, int offset, int size)
        {
            // An empty text is rejected, because on the wire a length of 0 is never valid.
            if (size == 0)
            {
                throw new MiddlewareException(StatusCode.StatusCodeInvalidParameter);
            }

            // The old buffer is reused whenever it is big enough, so Set does not allocate on
            // every call.
            if (size > Math.Max(this.data.Length, ReservedBufferSize))
            {
                // Grow the buffer, align to a word boundary (multiple of four), and give some extra space.
                int alignedNewSize = 4 * ((Math.Max(this.data.Length + (this.data.Length / 2), size) - 1) / 4 + 1);
                this.data = new byte[alignedNewSize];
            }
            // Offset and size are bounds-checked by Array.Copy. The buffer is not cleared, so it
            // may keep bytes from an earlier value past size.
            Array.Copy(message, offset, this.data, 0, size);
            this.size = size;
            this.isInitialized = true;
        }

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
            int lengthStartOffset = messageValidator.Offset;
            // Reads only the first byte so its flag bits can choose how many length bytes follow.
            byte serializedLength = messageValidator.ValidateUnsignedBinaryIntegralByte(Endian.EndianBig);

            if (UnknownLengthBitmap.isMultiByteLength.GetUnshifted(serializedLength) == 0)
            {
                serializedBodyLength = serializedLength;
            }
            else
            {
                // Rewinds so the whole 2- or 4-byte length is read again, flags included; the
                // flags are then masked off by GetShifted.
                messageValidator.Offset = lengthStartOffset;
                if (UnknownLengthBitmap.isFourByteLength.GetUnshifted(serializedLength) == 0)
                {
                    UInt16 extendedLength = messageValidator.ValidateUnsignedBinaryIntegralShort(Endian.EndianBig);
                    serializedBodyLength = TwoByteLengthBitmap.length.GetShifted(extendedLength);
                }
                else
                {
                    UInt32 longerLength = messageValidator.ValidateUnsignedBinaryIntegralInt(Endian.EndianBig);
                    serializedBodyLength = (int)FourByteLengthBitmap.length.GetShifted(longerLength);
                }
            }

            // Covers an explicit zero in any prefix form, which is consistent with Set refusing
            // empty text.
            if (serializedBodyLength == 0)
            {
                throw new MiddlewareException(StatusCode.StatusCodeOutOfRange);
            }

            serializedBodyOffset = messageValidator.Offset;
            messageValidator.ValidateBytes(serializedBodyLength);
        }

        /// <summary>
        /// Returns the text String value the TextArray is initialized to.
        /// If the TextArray hasn't been initialized, it will return "[NoInitialized]".
        /// </summary>
        /// <returns>Text string of the text array is initialized, "[NotInitialized]" otherwise.</returns>
        public override String ToString()
        {
            // Decodes the used bytes as UTF-8. Invalid sequences become replacement characters
            // rather than throwing.
            return !Initialized ? "[NotInitialized]" : global::System.Text.Encoding.UTF8.GetString(data, 0, this.size);
        }

        /// <summary>
        /// Deserialize the field from a string.
        /// </summary>
        /// <param name="messageValidator">Message validator containing the string.</param>
        public override void FromString(MessageValidator messageValidator)
        {
            // Takes the entire validator buffer as text, from offset 0, whatever the validator's
            // current position is.
            Set(messageValidator.Message, 0, messageValidator.Length);
        }

        /// <summary>
        /// Help string for the "fromString" method.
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
            // Zero is rejected; any other value, including MaxSerializedBodyLengthUndefined, is
            // allowed through.
            if (!IsValidSerializedBodyLength(maxSerializedBodyLength))
            {
                throw new MiddlewareException(StatusCode.StatusCodeInvalidParameter);
            }

            int lengthStartOffset = messageValidator.Offset;
            byte serializedLength = messageValidator.ValidateUnsignedBinaryIntegralByte(Endian.EndianBig);
            int size;

            if (UnknownLengthBitmap.isMultiByteLength.GetUnshifted(serializedLength) == 0)
            {
                // The length is kept in a local; this.size changes only when Set succeeds.
                size = serializedLength;
            }
            else
            {
                messageValidator.Offset = lengthStartOffset;
                if (UnknownLengthBitmap.isFourByteLength.GetUnshifted(serializedLength) == 0)
                {
                    UInt16 extendedLength = messageValidator.ValidateUnsignedBinaryIntegralShort(Endian.EndianBig);
                    size = TwoByteLengthBitmap.length.GetShifted(extendedLength);
                }
                else
                {
                    UInt32 longerLength = messageValidator.ValidateUnsignedBinaryIntegralInt(Endian.EndianBig);
                    size = (int)FourByteLengthBitmap.length.GetShifted(longerLength);
                }
            }

            if (size == 0)
            {
                throw new MiddlewareException(StatusCode.StatusCodeOutOfRange);
            }

            // Unlike SInt, a defined length here must match exactly rather than act as an upper
            // bound.
            if ((MaxSerializedBodyLengthUndefined != maxSerializedBodyLength) && (size != maxSerializedBodyLength))
            {
                throw new MiddlewareException(StatusCode.StatusCodeOutOfRange);
            }

            // ValidateBytes returns the body start and moves past it, and Set then copies from
            // that offset.
            int serializedBodyOffset = messageValidator.ValidateBytes(size);

            Set(messageValidator.Message, serializedBodyOffset, size);
        }

        private bool IsValidSerializedBodyLength(long maxSerializedBodyLength)
        {
            // Unknown length.
            return (0 != maxSerializedBodyLength);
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
            if (!IsValidSerializedBodyLength(maxSerializedBodyLength))
            {
                throw new MiddlewareException(StatusCode.StatusCodeInvalidParameter);
            }

            // Fixed-length form with no prefix. The caller's length is taken as the exact byte
            // count.
            int size = (int)maxSerializedBodyLength;

            int offset = messageValidator.ValidateBytes(size);

            Set(messageValidator.Message, offset, size);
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
            // There is no compression, so the body length is the text size.
            long serializedBodyLength = GetMaxSerializedBodyLength(size);

            if ((MaxSerializedBodyLengthUndefined != maxSerializedBodyLength)
                && (serializedBodyLength != maxSerializedBodyLength))
            {
                throw new MiddlewareException(StatusCode.StatusCodeInvalidParameter);
            }

            // Picks the shortest prefix that holds the length. For example, 127 takes one byte,
            // 128 takes two bytes (0x80 0x80), and 16384 takes four bytes.
            if (serializedBodyLength <= OneByteLengthBitmap.length.MaxValue)
            {
                messageBuilder.AppendByte((byte)serializedBodyLength, Endian.EndianBig);
            }
            else if (serializedBodyLength <= TwoByteLengthBitmap.length.MaxValue)
            {
                UInt16 encodedLength = 0;
                // Setting the 2-bit flag field to 1 gives bits 15 and 14 the values 1 and 0. The
                // isFourByteLength write below clears bit 14 again.
                encodedLength = TwoByteLengthBitmap.isMultiByteLength.Set(encodedLength, 1);
                encodedLength = TwoByteLengthBitmap.isFourByteLength.Set(encodedLength, 0);
                encodedLength = TwoByteLengthBitmap.length.Set(encodedLength, (int)serializedBodyLength);
                messageBuilder.AppendUShort(encodedLength, Endian.EndianBig);
            }
            else if (serializedBodyLength <= FourByteLengthBitmap.length.MaxValue)
            {
                UInt32 encodedLength = 0;
                encodedLength = FourByteLengthBitmap.isMultiByteLength.Set(encodedLength, 1L);
                encodedLength = FourByteLengthBitmap.isFourByteLength.Set(encodedLength, 1L);
                encodedLength = FourByteLengthBitmap.length.Set(encodedLength, serializedBodyLength);
                messageBuilder.AppendUInt(encodedLength, Endian.EndianBig);
            }
            else
            {
                // Lengths above the 30-bit maximum cannot be encoded. The check fails before
                // anything is written.
                throw new MiddlewareException(StatusCode.StatusCodeInvalidParameter);
            }

            // The prefix and body are appended one after the other; a failure in AppendBytes
            // leaves the prefix already written.
            messageBuilder.AppendBytes(data, 0, size);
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
        {
            long serializedBodyLength = GetMaxSerializedBodyLength(size);

            if ((MaxSerializedBodyLengthUndefined != maxSerializedBodyLength)
                && (serializedBodyLength != maxSerializedBodyLength))
            {
                throw new MiddlewareException(StatusCode.StatusCodeInvalidParameter);
            }

            // Writes the body only. The reader must already know the length, as in Deserialize.
            messageBuilder.AppendBytes(data, 0, size);
        }

        #endregion // MessageBuilding

        /// <summary>
        /// Assigns another field to this field. Type of the fields must match.
        /// </summary>
        /// <param name="fieldType">Field to be copied.</param>
        public override void Assign(IFieldType fieldType)
        {
            // Uses TextArray ==, which compares content, so an equal-content field returns early
            // without taking a copy of the buffer.
            if (this == fieldType)
            {
                return;
            }

            // Checks the exact runtime type. A null fieldType throws NullReferenceException here.
            if (GetType() != fieldType.GetType())
            {
                throw new MiddlewareException(StatusCode.StatusCodeMismatch);
            }

            TextArray myText = (TextArray)fieldType;

            this.isInitialized = myText.isInitialized;
            this.size = myText.size;
            // Takes a fresh buffer of the same capacity instead of sharing the source's array, so
            // later Set calls on either field do not affect the other.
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
            // Counts the body only; the 1 to 4 prefix bytes written by SerializeLengthAndBody are
            // not included.
            return GetMaxSerializedLength(size);
        }

        /// <summary>
        /// Calculates the maximum serialized length of the text.
        /// </summary>
        /// <param name="size">Size of the text.</param>
        /// <returns>The maximum serialized length of the text.</returns>
        public long GetMaxSerializedLength(int size)
        {
            return GetMaxSerializedBodyLength(size);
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
