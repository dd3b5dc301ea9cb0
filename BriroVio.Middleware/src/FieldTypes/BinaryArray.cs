/*
 * Holds a variable-length byte value for messages, kept in a reusable buffer of which only the
 * first size bytes are in use. Deserializing reads a big-endian length prefix of one, two or four
 * bytes, chosen by flag bits in its first byte, and then hands the body to Set. Set copies the
 * body in, grows the buffer when needed and marks the field initialized. Serializing picks the
 * shortest prefix that fits and appends the bytes. Text input is either "0x" followed by hex
 * digits or taken as raw bytes, and ToString prints lowercase hex.
 */
using System;
using System.Text;
using BriroVio.Middleware.BrivaTec;
using BriroVio.Middleware.Misc;

namespace BriroVio.Middleware.FieldTypes
{
    /// <summary>
    /// Two instances compare equal only when both are uninitialized or both hold the same bytes in
    /// use; buffer capacity never matters.
    /// </summary>
    public class BinaryArray : BaseFieldType, IComparable<BinaryArray>, IComparable, IEquatable<BinaryArray>
    {
        public const FieldTypeEnum FieldType = FieldTypeEnum.FieldTypeBinaryArray;

        /// <summary>
        /// Starting capacity of data. Set keeps the current buffer for any size up to the larger of
        /// this value and the current capacity.
        /// </summary>
        private const int ReservedBufferSize = 32;

        /*** Construction ***/

        public override FieldTypeEnum Type
        {
            get { return FieldTypeEnum.FieldTypeBinaryArray; }
        }

        public BinaryArray() { }
        /// <summary>
        /// Copies another BinaryArray; Assign throws Mismatch for any other field type.
        /// </summary>
        public BinaryArray(IFieldType fieldType)
            : this()
        {
            Assign(fieldType);
        }

        #region Object Overrides

        /// <summary>
        /// Hash Code override
        /// </summary>
        /// <returns></returns>
        public override int GetHashCode()
        {
            // The hash uses only the first size bytes, so two equal values always hash alike
            // whatever their buffer capacity; uninitialized values all hash to zero.
            if (data != null && Initialized)
                return (ByteUtils.GetHashCode(data, size));
            else
                return (0);
        }

        /// <summary>
        /// Equality comparison override
        /// </summary>
        /// <param name="o"></param>
        /// <returns>true <==> o is equal to this</returns>
        public override bool Equals(Object o)
        {
            if (null == o)
                return (false);

            // Exact runtime type match is required, so an instance of a derived type is never
            // equal to a plain BinaryArray here.
            if (o.GetType() != GetType())
                return (false);

            return (0 == CompareTo((BinaryArray)o));
        }

        /// <summary>
        /// Equality comparison override (for array types)
        /// </summary>
        /// <param name="other">class to compare to</param>
        /// <returns>true <==> the object to the right of this contains the same data
        /// as this</returns>
        public bool Equals(BinaryArray other)
        {
            if (ReferenceEquals(other, null))
            {
                return false;
            }
            return (0 == CompareTo(other));
        }

        public static bool operator ==(BinaryArray lhs, BinaryArray rhs)
        {
            // Two null references are equal, and a null left side against a non-null right side is
            // not. A non-null left side delegates to Equals, which returns false for a null right
            // side.
            if (ReferenceEquals(lhs, null) && ReferenceEquals(rhs, null))
                return (true);
            if (ReferenceEquals(lhs, null))
                return (false);

            return (lhs.Equals(rhs));
        }

        public static bool operator !=(BinaryArray lhs, BinaryArray rhs)
        {
            return (!(lhs == rhs));
        }
        #endregion

        /* Need to model IComparable, too...  These guys don't actually do anything over
         * and beyond what Equals() does */
        public int CompareTo(BinaryArray rhs)
        {
            // Uninitialized values sort before any initialized one and compare equal to each
            // other, so stale buffer contents never affect the result.
            if (!Initialized)
            {
                if (rhs.Initialized)
                    return (-1);
                return (0);
            }
            if (!rhs.isInitialized)
                return (1);

            // Only the first size bytes of each buffer take part in the comparison; the rest of
            // the capacity is ignored.
            return (ByteUtils.Compare(data, size, rhs.data, rhs.size));
        }

        public int CompareTo(Object obj)
        {
            // The cast throws InvalidCastException for any object that is not a BinaryArray.
            return (CompareTo((BinaryArray)obj));
        }

        /*** Field accessors/editors ***/

        /* size */
        public int Size
        {
            get
            {
                // Number of bytes in use, which can be smaller than the buffer capacity.
                return (size);
            }
        }

        /* indexer */
        public byte this[int index]
        {
            get
            {
                // The bounds checked here come from the buffer's capacity, not from Size.
                return (data[index]);
            }
        }

        /* set */
        public void Set(Byte[] message, int offset, int size)
        {
            /* Range validation */
            if (0 == size)
            {
                // A zero-length value is refused, so every stored value is at least one byte long.
                throw (new MiddlewareException(StatusCode.StatusCodeInvalidParameter));
            }

            /* Validate storage: field storage */
            if (size > Math.Max(data.Length, ReservedBufferSize))
            {
                // The new buffer is at least one and a half times the old capacity. With a 32-byte
                // buffer, size 40 gives max(48, 40) = 48, and size 50 gives max(48, 50) = 50.
                int newBufferSize = (Math.Max(data.Length + (data.Length / 2), size));
                // Rounds up to a multiple of 4: 50 becomes ((49 / 4) + 1) * 4 = 52, while 48 stays
                // 48.
                newBufferSize = (((newBufferSize - 1) / 4) + 1) * 4;
                // The old contents are dropped rather than copied, because the copy below replaces
                // the whole value; the buffer never shrinks.
                data = new Byte[newBufferSize];
            }

            /* Array copy */
            Array.Copy(message, offset, data, 0, size);

            /* Assignment */
            this.size = size;

            /* We are now officially initialized */
            isInitialized = true;
        }

        /* validates length and body */
        public static void ValidateSerializedLengthAndBody(MessageValidator messageValidator,
            out int serializedBodyOffset, out int serializedBodyLength)
        {
            // Saved so that the multi-byte branch can re-read the first byte as the start of a
            // wider length word.
            Int32 savedOffset = messageValidator.Offset;
            // The first byte is either the whole length or the first byte of a longer prefix, and
            // its multi-byte flag decides which.
            UInt16 lengthFlag = messageValidator.ValidateUnsignedBinaryIntegralByte(Endian.EndianBig);

            // With the multi-byte flag clear, the byte itself is the length: 0x05 means a one-byte
            // prefix followed by a 5-byte body.
            if (0 == (UnknownLengthBitmap.isMultiByteLength.GetUnshifted((Byte)(lengthFlag))))
            {
                /* Validate length data */
                serializedBodyLength = lengthFlag;
            }
            else
            {
                // Rewinding makes the two- or four-byte read include the flag bits. The bitmap's
                // length field then extracts only the length.
                messageValidator.Offset = savedOffset;
                if (0 == (UnknownLengthBitmap.isFourByteLength.GetUnshifted((Byte)(lengthFlag))))
                {
                    UInt16 validatedLength = messageValidator.ValidateUnsignedBinaryIntegralShort(Endian.EndianBig);
                    // Two-byte prefix, used when the four-byte flag is clear; the length comes
                    // from TwoByteLengthBitmap's length field.
                    serializedBodyLength = TwoByteLengthBitmap.length.GetShifted(validatedLength);
                }
                else
                {
                    UInt32 validatedLength = messageValidator.ValidateUnsignedBinaryIntegralInt(Endian.EndianBig);
                    // Four-byte prefix, used when both flags are set; the length comes from
                    // FourByteLengthBitmap's length field.
                    serializedBodyLength = (Int32)FourByteLengthBitmap.length.GetShifted(validatedLength);
                }
            }

            /* Size check */
            if (0 == serializedBodyLength)
            {
                /* Failure: invalid input */
                throw (new MiddlewareException(StatusCode.StatusCodeOutOfRange));
            }

            /* Validate body data */
            serializedBodyOffset = messageValidator.Offset;
            // Confirms that the body bytes are present. The offset was captured just before this
            // check, so it points at the first body byte.
            messageValidator.ValidateBytes(serializedBodyLength);
        }

        #region BaseFieldType Implementation
        /// <summary>
        /// Returns the field in a displayable format suitable
        /// for ASCII representation of the message.
        /// </summary>
        /// <returns>the field as a string</returns>
        public override String ToString()
        {
            /* Initialized */
            if (!(Initialized))
            {
                return ("[NotInitialized]");
            }

            // Each byte becomes two lowercase hex digits, high nibble first, so {0xAB, 0x01}
            // prints as "0xab01".
            StringBuilder sb = new StringBuilder("0x");

            for (int dataIndex = 0; dataIndex < size; ++dataIndex)
            {
                sb.Append(hexDigitList[(data[dataIndex] >> 4) & 0x0f]);
                sb.Append(hexDigitList[(data[dataIndex] & 0x0f)]);
            }

            return (sb.ToString());
        }

        public override void FromString(MessageValidator messageValidator)
        {
            string[] hexFormat = new string[] { "0x", "0X" };
            bool hasHexFormat = true;
            byte[] firstTwoBytes = new byte[hexFormat[0].Length];

            try
            {
                // Reads the first two bytes to look for the prefix. A message shorter than two
                // bytes throws here, the exception is caught, and parsing falls through to the
                // raw-byte path.
                messageValidator.ValidateBytesCopy(hexFormat[0].Length, firstTwoBytes, 0);
            }
            catch (MiddlewareException)
            {
                /* No room to validate header */
                hasHexFormat = false;
            }
            // This decode also runs on the fallback path, where the array still holds zeros; the
            // result is used only when hasHexFormat is true.
            string firstTwoString = Encoding.UTF8.GetString(firstTwoBytes, 0, firstTwoBytes.Length);
            // Without a hex prefix, the raw path below stores messageValidator.Message from offset
            // 0 for its full Length. The two bytes read above are therefore included, and an empty
            // message is rejected by Set.
            if (hasHexFormat)
            {
                if (firstTwoString.StartsWith(hexFormat[0]) ||
                  firstTwoString.StartsWith(hexFormat[1]))
                {
                    /* String representation starts with literal "0x", i.e. hex format */
                    StringBuilder sb = new StringBuilder();
                    // Everything after the prefix is parsed as hex until the message ends.
                    while (!(messageValidator.IsEndOfMessage()))
                    {
                        UInt16 hexChar = messageValidator.ValidateAsciiHexadecimalShort(Endian.EndianLittle);
                        sb.Append((char)hexChar);
                    }
                    // Each char is stored back as one byte holding its decoded value.
                    byte[] target = Encoding.Latin1.GetBytes(sb.ToString());
                    // A bare "0x" with nothing after it yields an empty array, which Set rejects
                    // with InvalidParameter.
                    Set(target, 0, target.Length);
                    return;
                }
            }
            /* String representation has no "0x" header, i.e. is formatted in "string format". */
            Set(messageValidator.Message, 0, messageValidator.Length);
        }

        /// <summary>
        /// Gets the string format for the Ascii representation of the field.
        /// </summary>
        /// <returns></returns>

        public override string GetFromStringFormat()
        {
            return "";
        }

        /// <summary>
        /// Initializes the field from a buffer.
        /// </summary>
        /// <param name="serialized"></param>

        public override void DeserializeLengthAndBody(MessageValidator messageValidator,
            long maxSerializedBodyLength)
        {
            /* Validate length */
            if (!(IsValidSerializedBodyLength(maxSerializedBodyLength)))
            {
                /* Fail: input length is invalid */
                throw (new MiddlewareException(StatusCode.StatusCodeInvalidParameter));
            }

            // Decodes the prefix the same way as ValidateSerializedLengthAndBody, but this method
            // stores the body instead of only checking it.
            int savedOffset = messageValidator.Offset;
            byte lengthFlag = (messageValidator.ValidateUnsignedBinaryIntegralByte(Endian.EndianBig));
            // The length is kept in a local; this.size changes only when Set succeeds.
            Int32 size;

            // The decoded length goes into the local size; this.size changes only when Set
            // succeeds.
            if (0 == (UnknownLengthBitmap.isMultiByteLength.GetUnshifted(lengthFlag)))
            {
                /* Validate length data */
                size = lengthFlag;
            }
            else
            {
                // Rewinds so the wider read includes the flag bits in the first byte.
                messageValidator.Offset = savedOffset;
                if (0 == (UnknownLengthBitmap.isFourByteLength.GetUnshifted(lengthFlag)))
                {
                    UInt16 validatedLength = messageValidator.ValidateUnsignedBinaryIntegralShort(Endian.EndianBig);
                    size = TwoByteLengthBitmap.length.GetShifted(validatedLength);
                }
                else
                {
                    UInt32 validatedLength = messageValidator.ValidateUnsignedBinaryIntegralInt(Endian.EndianBig);
                    size = (Int32)FourByteLengthBitmap.length.GetShifted(validatedLength);
                }
            }

            /* Size check */
            if (0 == size)
            {
                /* Failure: invalid input */
                throw (new MiddlewareException(StatusCode.StatusCodeOutOfRange));
            }

            // A defined maximum must match the decoded length exactly, not merely bound it: a
            // limit of 8 with a prefix saying 5 fails with OutOfRange.
            if ((MaxSerializedBodyLengthUndefined != maxSerializedBodyLength) && (size != maxSerializedBodyLength))
            {
                /* Fail: input length does not match headers provided to the framing object */
                throw (new MiddlewareException(StatusCode.StatusCodeOutOfRange));
            }

            /* Implicitly validate */
            int actualSerializedBodyOffset = messageValidator.ValidateBytes(size);

            /* Set data content */
            Set(messageValidator.Message, actualSerializedBodyOffset, size);
        }

        /// <summary>
        /// Only zero is rejected, so MaxSerializedBodyLengthUndefined and every other nonzero value
        /// pass this check.
        /// </summary>
        private bool IsValidSerializedBodyLength(long maxSerializedBodyLength)
        {
            /* Length is defined */
            return (0 != (maxSerializedBodyLength));
        }
        /// <summary>
        /// Reads with no expected length, so only the prefix decides how many bytes are taken.
        /// </summary>
        public override void DeserializeLengthAndBody(MessageValidator messageValidator)
        {
            DeserializeLengthAndBody(messageValidator, MaxSerializedBodyLengthUndefined);
        }

        public override void Deserialize(MessageValidator messageValidator,
            long maxSerializedBodyLength)
        {
            /* Validate length */
            if (!(IsValidSerializedBodyLength(maxSerializedBodyLength)))
            {
                /* Fail: input length is invalid */
                throw (new MiddlewareException(StatusCode.StatusCodeInvalidParameter));
            }

            // The body length comes entirely from the caller; no prefix is read.
            int serializedBodyLength = (int)maxSerializedBodyLength;
            int serializedBodyOffset = messageValidator.ValidateBytes(serializedBodyLength);
            Set(messageValidator.Message, serializedBodyOffset, serializedBodyLength);
        }

        /// <summary>
        /// Serializes field to a buffer.
        /// </summary>
        /// <param name="serialized"></param>
        /// <param name="serializedLength"></param>
        /// <returns></returns>
        public override void SerializeLengthAndBody(MessageBuilder messageBuilder)
        {
            // With MaxSerializedBodyLengthUndefined, the length check in the private overload is
            // skipped.
            SerializeLengthAndBody(messageBuilder, MaxSerializedBodyLengthUndefined);
        }

        #region Serialization
        public void SerializeLengthAndBody(MessageBuilder messageBuilder,
            long maxSerializedBodyLength)
        {
            if (!(Initialized))
            {
                throw (new MiddlewareException(StatusCode.StatusCodeNotInitialized));
            }

            // Passes this instance's buffer and the count of bytes in use, so bytes past size are
            // never written.
            SerializeLengthAndBody(messageBuilder, maxSerializedBodyLength, data, size);
        }

        private void SerializeLengthAndBody(MessageBuilder messageBuilder,
                                            long maxSerializedBodyLength,
                                            Byte[] data,
                                            Int32 size)
        {
            /* Optionally validate total length prefix before writing */
            long serializeLength = GetMaxSerializedBodyLength(size);
            // A defined maximum must equal the body length exactly, as on the read side; nothing
            // is written when the check fails.
            if ((MaxSerializedBodyLengthUndefined != maxSerializedBodyLength) &&
                (serializeLength != maxSerializedBodyLength))
            {
                throw (new MiddlewareException(StatusCode.StatusCodeInvalidParameter));
            }

            // Picks the shortest prefix that fits. With the one-byte length field declared 7 bits
            // wide, 100 bytes take a one-byte prefix and 200 bytes take two. Lengths beyond the
            // four-byte field's maximum are rejected.
            if (serializeLength <= OneByteLengthBitmap.length.MaxValue)
            {
                /* Write one-byte length */
                messageBuilder.AppendByte((Byte)serializeLength, Endian.EndianBig);
            }
            else if (serializeLength <= TwoByteLengthBitmap.length.MaxValue)
            {
                /* Write two-byte length */
                UInt16 lengthFlags = 0;

                // Both flags are written alongside the length, so a reader's first byte shows the
                // multi-byte flag set and the four-byte flag clear.
                lengthFlags = TwoByteLengthBitmap.isMultiByteLength.Set(lengthFlags, 1);
                lengthFlags = TwoByteLengthBitmap.isFourByteLength.Set(lengthFlags, 0);
                lengthFlags = TwoByteLengthBitmap.length.Set(lengthFlags, (UInt16)serializeLength);

                messageBuilder.AppendUShort(lengthFlags, Endian.EndianBig);
            }
            else if (serializeLength <= FourByteLengthBitmap.length.MaxValue)
            {
                /* Write four-byte length */
                UInt32 lengthFlags = 0;

                // Both flags are set here, which sends a reader into the four-byte branch.
                lengthFlags = FourByteLengthBitmap.isMultiByteLength.Set(lengthFlags, 1);
                lengthFlags = FourByteLengthBitmap.isFourByteLength.Set(lengthFlags, 1);
                lengthFlags = FourByteLengthBitmap.length.Set(lengthFlags, serializeLength);

                // Written big-endian so that the flag bits land in the first byte, where the
                // readers look for them.
                messageBuilder.AppendUInt(lengthFlags, Endian.EndianBig);
            }
            else
            {
                throw (new MiddlewareException(StatusCode.StatusCodeInvalidParameter));
            }

            // The body follows the prefix directly, with no padding.
            messageBuilder.AppendBytes(data, 0, size);
        }

        public override void Serialize(MessageBuilder messageBuilder, long maxSerializedBodyLength)
        {
            if (!(Initialized))
            {
                throw (new MiddlewareException(StatusCode.StatusCodeNotInitialized));
            }

            Serialize(messageBuilder, maxSerializedBodyLength, data, size);
        }

        private void Serialize(MessageBuilder messageBuilder,
                               long maxSerializedBodyLength,
                               Byte[] data,
                               Int32 size)
        {
            /* Optionally validate total length prefix before writing */
            long serializeLength = GetMaxSerializedBodyLength(size);
            if ((MaxSerializedBodyLengthUndefined != maxSerializedBodyLength) &&
                (serializeLength != maxSerializedBodyLength))
            {
                throw (new MiddlewareException(StatusCode.StatusCodeInvalidParameter));
            }

            // Only the body is written; a reader must learn its length from elsewhere, as
            // Deserialize does.
            messageBuilder.AppendBytes(data, 0, size);
        }

        #endregion
        #region FieldTypes
        public override void Assign(IFieldType fieldType)
        {
            /* Assign is a no-op if the same instance */
            if (Object.ReferenceEquals(fieldType, this))
            {
                // Self-assignment returns early, before any buffer is replaced.
                return;
            }

            /* Require compatible instance */
            if (GetType() != fieldType.GetType())
            {
                throw (new MiddlewareException(StatusCode.StatusCodeMismatch));
            }

            /* Assign */
            BinaryArray _fieldType = (BinaryArray)fieldType;
            isInitialized = _fieldType.isInitialized;
            size = _fieldType.size;
            // A fresh buffer with the source's full capacity is filled, bytes past size included,
            // so the two instances share no storage afterwards.
            data = new Byte[_fieldType.data.Length];
            Array.Copy(_fieldType.data, 0, data, 0, _fieldType.data.Length);
        }

        /// <summary>
        /// Returns the length of the field when serialized.
        /// </summary>
        /// <returns></returns>
        public override long GetSerializedLength()
        {
            /* Check for invalid case where the value is not initialized */
            if (!(Initialized))
            {
                // An uninitialized field reports length 0.
                return (0);
            }

            // Counts the body bytes only: GetMaxSerializedLength returns size unchanged, so no
            // prefix bytes are added.
            long maxLength = GetMaxSerializedLength(size);
            return (maxLength);
        }
        #endregion

        /* Calculated length of serialized self, BYTES */
        public long GetMaxSerializedLength(int size)
        {
            return (GetMaxSerializedBodyLength(size));
        }

        public long GetMaxSerializedBodyLength(long size)
        {
            return size;
        }

        #endregion
        #region Private Data Members

        /// <summary>
        /// Buffer whose first size bytes hold the value. Set and Assign may replace it.
        /// </summary>
        private Byte[] data = new Byte[ReservedBufferSize];
        private Int32 size;
        #endregion

        /// <summary>
        /// Flag positions read from the first prefix byte before the prefix width is known.
        /// </summary>
        private static class UnknownLengthBitmap
        {
            public static readonly BitField isFourByteLength = new BitField(6, 1);
            public static readonly BitField isMultiByteLength = new BitField(isFourByteLength.OffsetPlusLength, 1);
        }
        private static class OneByteLengthBitmap
        {
            public static readonly BitField length = new BitField(0, 7);
            public static readonly BitField isMultiByteLength = new BitField(length.OffsetPlusLength, 1);
        }
        /// <summary>
        /// Layout of a two-byte prefix as one big-endian 16-bit word.
        /// </summary>
        private static class TwoByteLengthBitmap
        {
            public static readonly BitField length = new BitField(0, 14);
            public static readonly BitField isFourByteLength = new BitField(length.OffsetPlusLength, 1);
            public static readonly BitField isMultiByteLength = new BitField(isFourByteLength.OffsetPlusLength, 2);
        }
        /// <summary>
        /// Layout of a four-byte prefix as one big-endian 32-bit word.
        /// </summary>
        private static class FourByteLengthBitmap
        {
            public static readonly BitField length = new BitField(0, 30);
            public static readonly BitField isFourByteLength = new BitField(length.OffsetPlusLength, 1);
            public static readonly BitField isMultiByteLength = new BitField(isFourByteLength.OffsetPlusLength, 1);
        }

        /* Character lookup table, nibble-oriented indexing */
        static private char[] hexDigitList = { '0', '1', '2', '3', '4', '5', '6', '7',
                                             '8', '9', 'a', 'b', 'c', 'd', 'e', 'f' };

    }
}
