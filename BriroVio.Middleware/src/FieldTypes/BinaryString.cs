using System;
using System.Text;
using BriroVio.Middleware.BrivaTec;
using BriroVio.Middleware.Misc;

namespace BriroVio.Middleware.FieldTypes
{
    /// <summary>
    /// Byte string of 1 to 255 bytes, always written with a single-byte length prefix.
    /// </summary>
    public class BinaryString : BaseFieldType, IComparable<BinaryString>, IComparable, IEquatable<BinaryString>
    {
        public const FieldTypeEnum FieldType = FieldTypeEnum.FieldTypeBinaryString;

        private const int ReservedBufferSize = 32;

        #region Overrides

        /// <summary>
        /// The FieldTypeEnum of this Field
        /// </summary>
        public override FieldTypeEnum Type
        {
            get { return FieldTypeEnum.FieldTypeBinaryString; }
        }

        #endregion

        #region Field accessors/editors

        /// <summary>
        /// Access the number of bytes in the string
        /// </summary>
        public Int32 Size
        {
            get
            {
                return size;
            }
        }

        /// <summary>
        /// Access an array of raw bytes
        /// </summary>
        public Byte[] Data
        {
            get
            {
                // Returns the live buffer, not a copy; it may be longer than Size, and changes
                // made through it change this field.
                return data;
            }
        }

        /// <summary>
        /// Retrieve a specified byte
        /// </summary>
        public Byte this[Int32 index]
        {
            get
            {
                return data[index];
            }
        }


        #endregion

        #region Construction
        public BinaryString() { }
        public BinaryString(IFieldType fieldType)
            : this()
        {
            Assign(fieldType);
        }

        #endregion

        #region Object Overrides

        /// <summary>
        /// Hash Code override
        /// </summary>
        /// <returns></returns>
        public override int GetHashCode()
        {
            // Hash is taken from the bytes in use only; equal values always hash alike.
            if (!Initialized)
                return (0);
            return (ByteUtils.GetHashCode(data, size));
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

            if (o.GetType() != GetType())
                return (false);

            return (0 == CompareTo((BinaryString)o));
        }

        /// <summary>
        /// Equality comparison override (for array types)
        /// </summary>
        /// <param name="other">class to compare to</param>
        /// <returns>true <==> the object to the right of this contains the same data
        /// as this</returns>
        public bool Equals(BinaryString other)
        {
            if (ReferenceEquals(other, null))
            {
                return false;
            }
            return (0 == CompareTo(other));
        }

        public static bool operator ==(BinaryString lhs, BinaryString rhs)
        {
            if (ReferenceEquals(lhs, null) && ReferenceEquals(rhs, null))
                return (true);
            if (ReferenceEquals(lhs, null))
                return (false);

            return (lhs.Equals(rhs));
        }

        public static bool operator !=(BinaryString lhs, BinaryString rhs)
        {
            return (!(lhs == rhs));
        }
        #endregion

        #region Comparable methods
        /// <summary>
        /// Provide a relative comparison value
        /// </summary>
        /// <param name="rhs">this 'compared with' rhs</param>
        /// <returns>0 => equal</returns>
        public int CompareTo(BinaryString rhs)
        {
            if (!Initialized)
            {
                if (rhs.Initialized)
                    return (-1);
                return (0);
            }
            if (!rhs.isInitialized)
                return (1);

            return (ByteUtils.Compare(data, size, rhs.data, rhs.size));
        }

        /// <summary>
        /// Compare interface -- just passes through
        /// </summary>
        /// <param name="obj">this 'compared with' obj</param>
        /// <returns></returns>
        public int CompareTo(Object obj)
        {
            return (CompareTo((BinaryString)obj));
        }

        #endregion
        #region Type specific methods

        /// <summary>
        /// Set the value of this object to a publish field specified by a range in a buffer
        /// </summary>
        /// <param name="message">buffer containing publishField</param>
        /// <param name="offset">buffer offset of publish field</param>
        /// <param name="size">length of the publish field</param>
        public void Set(Byte[] message, Int32 offset, Int32 size)
        {
            /* Range validation */
            if (0 == size)
            {
                // Zero length is rejected, matching the wire rule that the length byte is at least
                // 1.
                throw (new MiddlewareException(StatusCode.StatusCodeInvalidParameter));
            }

            /* Validate storage */
            if (size > Math.Max(data.Length, ReservedBufferSize))
            {
                // Grow by 50% or to the needed size, then round up to a multiple of four; for
                // example 32 asked for 50 gives 52.
                int newBufferSize = (Math.Max(data.Length + (data.Length / 2), size));
                newBufferSize = (((newBufferSize - 1) / 4) + 1) * 4;
                data = new byte[newBufferSize];
            }

            /* Array copy */
            Array.Copy(message, offset, data, 0, size);

            /* Assignment */
            this.size = size;

            /* We are now officially initialized */
            isInitialized = true;
        }

        /// <summary>
        /// Validates a serialized buffer.
        /// </summary>
        /// <param name="messageValidator"></param>
        public static void ValidateSerializedLengthAndBody(MessageValidator messageValidator,
            out int serializedBodyOffset, out int serializedBodyLength)
        {
            // A one-byte prefix cannot express more than 255 bytes.
            int maxSerializedBodyLength = 255;

            /* Validate length */
            int actualSerializedBodyLength = ((messageValidator.ValidateUnsignedBinaryIntegralByte(1,
                (byte)maxSerializedBodyLength, (Endian.EndianLittle))));

            serializedBodyLength = actualSerializedBodyLength;

            serializedBodyOffset = messageValidator.Offset;
            /* Validate body */
            messageValidator.ValidateBytes (actualSerializedBodyLength);
        }

        #region BaseFieldType Implementation
        /// <summary>
        /// Returns the value of this object as a string for debugging purposes.
        /// </summary>
        /// <returns>this object as a string</returns>
        public override string ToString()
        {
            /* Initialized */
            if (!(Initialized))
            {
                return ("[NotInitialized]");
            }

            StringBuilder sb = new StringBuilder("0x");

            /* Only the bytes in use */
            for (int dataIndex = 0; dataIndex < size; ++dataIndex)
            {
                sb.Append(hexDigitList[(data[dataIndex] >> 4) & 0x0f]);
                sb.Append(hexDigitList[(data[dataIndex] & 0x0f)]);
            }

            return (sb.ToString());
        }

        /// <summary>
        /// Comparison against a specified data type (hinted as hex or ascii
        /// </summary>
        /// <param name="isHexFormat"></param>
        /// <returns></returns>
        public string ToString(bool isHexFormat)
        {
            /* Initialized */
            if (!(Initialized))
            {
                return ("[NotInitialized]");
            }

            /* Format hinted: hex */
            if (isHexFormat)
            {
                return (ToString());
            }

            /* Format hinted: ascii */
            return (Encoding.UTF8.GetString(data, 0, size));
        }

        public override void FromString(MessageValidator messageValidator)
        {
            string[] hexFormat = new string[] { "0x", "0X" };
            bool hasHexFormat = true;
            byte[] firstTwoBytes = new byte[hexFormat[0].Length];

            try
            {
                messageValidator.ValidateBytesCopy(hexFormat[0].Length, firstTwoBytes, 0);
            }
            catch (MiddlewareException)
            {
                /* No room to validate header */
                hasHexFormat = false;
            }
            string firstTwoString = Encoding.UTF8.GetString(firstTwoBytes, 0, firstTwoBytes.Length);
            if (hasHexFormat)
            {
                if (firstTwoString.StartsWith(hexFormat[0]) ||
                  firstTwoString.StartsWith(hexFormat[1]))
                {
                    /* String representation starts with literal "0x", i.e. hex format */
                    StringBuilder sb = new StringBuilder();
                    while (!(messageValidator.IsEndOfMessage()))
                    {
                        // After the prefix, pairs of hex characters are read until the end; each
                        // decoded value is appended as one char and later stored as one byte.
                        UInt16 hexChar = messageValidator.ValidateAsciiHexadecimalShort(Endian.EndianLittle);
                        sb.Append((char)hexChar);
                    }
                    byte[] target = Encoding.Latin1.GetBytes(sb.ToString());
                    Set(target, 0, target.Length);
                    return;
                }
            }
            /* String representation has no "0x" header, i.e. is formatted in "string format". */
            Set(messageValidator.Message, 0, messageValidator.Length);
        }

        /// <summary>
        /// Provides a format for a possible post-min-conversion string representation.
        /// </summary>
        /// <returns></returns>
        public override string GetFromStringFormat()
        {
            return "";
        }

        /// <summary>
        /// Deserializes a buffer into this object.
        /// </summary>
        /// <param name="serialized"></param>
        public override void DeserializeLengthAndBody(MessageValidator messageValidator,
            long maxSerializedBodyLength)
        {
            // The limit is truncated to a byte, so the undefined sentinel becomes 255, and the
            // length byte must be between 1 and that limit.
            int validatedLength = ((messageValidator.ValidateUnsignedBinaryIntegralByte(1,
                (byte)maxSerializedBodyLength, (Endian.EndianLittle))));

            int lastValidatedOffset = messageValidator.ValidateBytes (validatedLength);

            /* Set data content */
            Set(messageValidator.Message, lastValidatedOffset, validatedLength);
        }
        public override void DeserializeLengthAndBody(MessageValidator messageValidator)
        {
            DeserializeLengthAndBody(messageValidator, MaxSerializedBodyLengthUndefined);
        }

        public override void Deserialize(MessageValidator messageValidator,
            long maxSerializedBodyLength)
        {
            // Same as DeserializeLengthAndBody: the bare form still reads a length byte here.
            int validatedLength = ((messageValidator.ValidateUnsignedBinaryIntegralByte(1,
                (byte)maxSerializedBodyLength, (Endian.EndianLittle))));

            int lastValidatedOffset = messageValidator.ValidateBytes (validatedLength);

            /* Set data content */
            Set(messageValidator.Message, lastValidatedOffset, validatedLength);
        }


        public void DeserializeBody(Byte[] serializedBody, Int32 serializedBodyOffset, Int32 serializedBodyLength)
        {
            int actualOffset;
            int actualSize;

            /* ALERT: assumes body is entire input, but requires explicit offset value */
            DeserializeBody(serializedBody, serializedBodyLength,
                out actualOffset, out actualSize);

            // The body is taken from serializedBodyOffset in the given buffer, with the length
            // checked to be between 1 and 255.
            Set(serializedBody, actualOffset+serializedBodyOffset, actualSize);
        }

        /// <summary>
        /// Deserializes a buffer into this object.
        /// </summary>
        /// <param name="serialized"></param>
        /// <param name="serializedLength"></param>
        private void DeserializeBody(Byte[] serializedBody, Int32 serializedBodyLength,
            out Int32 offset, out Int32 size)
        {
            /* Validate length */
            if (!(IsValidSerializedBodyLength(serializedBodyLength)))
            {
                throw (new MiddlewareException(StatusCode.StatusCodeInvalidParameter));
            }

            offset = (0);
            size = serializedBodyLength;
        }

        private bool IsValidSerializedBodyLength(int serializedBodyLength)
        {
            // Valid lengths are 1 to 255.
            return ((0 < serializedBodyLength) && (MaxSerializedBodyLength >= serializedBodyLength));
        }

        /// <summary>
        /// Serializes field to a buffer.
        /// </summary>
        /// <param name="serialized"></param>
        /// <param name="serializedLength"></param>
        /// <returns></returns>
        public override void SerializeLengthAndBody(MessageBuilder messageBuilder)
        {
            SerializeLengthAndBody(messageBuilder, MaxSerializedBodyLengthUndefined);
        }

        public override void Serialize(MessageBuilder messageBuilder, long maxSerializedBodyLength)
        {
            if (!(Initialized))
            {
                throw (new MiddlewareException(StatusCode.StatusCodeNotInitialized));
            }

            Serialize(messageBuilder, maxSerializedBodyLength, data, size);
        }

        #region Serialization
        
        /// <summary>
        /// Serializes field to a buffer.
        /// </summary>
        /// <param name="serialized"></param>
        /// <param name="serializedLength"></param>
        /// <returns></returns>
        public void SerializeLengthAndBody(MessageBuilder messageBuilder, long maxSerializedBodyLength)
        {
            if (!(Initialized))
            {
                throw (new MiddlewareException(StatusCode.StatusCodeNotInitialized));
            }

            SerializeLengthAndBody(messageBuilder, maxSerializedBodyLength, data, size);
        }

        private void SerializeLengthAndBody(MessageBuilder messageBuilder, 
                                            long maxSerializedBodyLength, 
                                            Byte[] data, 
                                            Int32 size)
        {
            Serialize(messageBuilder, maxSerializedBodyLength, data, size);
        }

        private void Serialize(MessageBuilder messageBuilder, 
                               long maxSerializedBodyLength, 
                               Byte[] data, 
                               Int32 size)
        {
            /* Optionally validate total length prefix before writing */
            long serializeLength = GetMaxSerializedBodyLength(size);
            // A zero, oversized, or above-limit length is reported as not initialized rather than
            // as an invalid parameter.
            if ((0 == (size)) || (serializeLength > MaxSerializedBodyLength) ||
                (serializeLength > maxSerializedBodyLength))
            {
                throw (new MiddlewareException(StatusCode.StatusCodeNotInitialized));
            }

            /* body length prepended as single (little endian) byte */
            messageBuilder.AppendByte((byte)serializeLength, Endian.EndianLittle);

            /* String */
            messageBuilder.AppendBytes(data, 0, size);
        }

        #endregion
        #region FieldTypes
        
        /// <summary>
        /// Initializes the field from another compatible field object.
        /// </summary>
        /// <param name="aff"></param>
        
        public override void Assign(IFieldType fieldType)
        {
            /* Assign is a no-op if the same instance */
            if (Object.ReferenceEquals(fieldType, this))
            {
                return;
            }

            /* Require compatible instance */
            if (GetType() != fieldType.GetType())
            {
                throw (new MiddlewareException(StatusCode.StatusCodeMismatch));
            }

            /* Assign */
            BinaryString _fieldType = (BinaryString)fieldType;
            isInitialized = _fieldType.isInitialized;
            size = _fieldType.size;
            // The full buffer is copied, including bytes past size, so the copy keeps the same
            // capacity.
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
                return (0);
            }

            long maxLength = GetMaxSerializedLength (size);
            return (maxLength);
        }
        #endregion

        /* maximum length of body */
        private const int MaxSerializedBodyLength  = 0xff;

        /* Calculated length of serialized self, BYTES */
        public long GetMaxSerializedLength(long size)
        {
            // One length byte plus the body; for example 10 bytes serialize as 11.
            return (1 /* length prefixed */ + GetMaxSerializedBodyLength(size));
        }

        public long GetMaxSerializedBodyLength(long size)
        {
            return size;
        }

        #endregion
        #endregion

        #region Private Data Members
        private Byte[] data = new Byte[ReservedBufferSize];
        private Int32 size;

        #endregion

        /* Character lookup table, nibble-oriented indexing */
        static private char[] hexDigitList = { '0', '1', '2', '3', '4', '5', '6', '7',
                                             '8', '9', 'a', 'b', 'c', 'd', 'e', 'f' };
    }
}
