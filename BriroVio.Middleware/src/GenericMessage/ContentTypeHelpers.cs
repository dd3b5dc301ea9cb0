/*
 * Built-in per-type codecs: each helper reports a value's content-type tag and the byte width of
 * its prefix, writes the body, and on read checks the tag before parsing. Integral helpers write
 * the value itself in numberOfBytes little-endian bytes. String, Uuid and Address write a byte
 * count of that width and then the payload. Bool carries its value in numberOfBytes alone.
 * DateTime uses its own length-and-body form. A tag mismatch throws StatusCodeInvalidFieldType
 * everywhere except DateTime, which throws StatusCodeInvalidField.
 */
using BriroVio.Middleware.BrivaTec;
using BriroVio.Middleware.FieldTypes;
using Address = BriroVio.Middleware.System.Address;

namespace BriroVio.Middleware.GenericMessage
{
    /// <summary>
    /// UInt8ContentTypeHelper is the built-in IContentTypeHelper
    /// implementation for UInt8 fields.
    /// </summary>
    internal class UInt8ContentTypeHelper : ContentTypeHelper<byte>
    {
        /// <summary>
        /// Unsigned integrals of every width share ContentTypeInitial, so the tag alone does not
        /// say which width was sent; the helper chosen for the field decides the C# type.
        /// </summary>
        public ContentType GetContentType(byte t)
        {
            return ContentType.ContentTypeInitial;
        }

        /// <summary>
        /// A byte always fits in one byte, so no size lookup is needed here.
        /// </summary>
        public int GetLengthLength(byte t)
        {
            return 1;
        }

        public void Serialize(MessageBuilder messageBuilder, int numberOfBytes, byte t)
        {
            messageBuilder.AppendUIntegral(t, numberOfBytes, Endian.EndianLittle);
        }

        public byte Deserialize(MessageValidator messageValidator, ContentType contentType, int numberOfBytes)
        {
            if (ContentType.ContentTypeInitial == contentType)
            {
                // numberOfBytes comes from the field header and sets how many little-endian bytes
                // are read.
                return (byte)messageValidator.ValidateUnsignedBinaryIntegral(numberOfBytes, Endian.EndianLittle);
            }
            // Any other tag, including ContentTypeInt, is rejected, so a signed field cannot be
            // read into a byte.
            throw new MiddlewareException(StatusCode.StatusCodeInvalidFieldType);
        }
    }

    /// <summary>
    /// UInt16ContentTypeHelper is the built-in IContentTypeHelper
    /// implementation for UInt16 fields.
    /// </summary>
    internal class UInt16ContentTypeHelper : ContentTypeHelper<ushort>
    {
        public ContentType GetContentType(ushort t)
        {
            return ContentType.ContentTypeInitial;
        }

        public int GetLengthLength(ushort t)
        {
            // The width is the byte count SmallestIntegralSize gives for this value, so small
            // values take fewer bytes than the full type.
            return SmallestIntegralSize.GetSmallestIntegralSize(t);
        }

        public void Serialize(MessageBuilder messageBuilder, int numberOfBytes, ushort t)
        {
            messageBuilder.AppendUIntegral(t, numberOfBytes, Endian.EndianLittle);
        }

        public ushort Deserialize(MessageValidator messageValidator, ContentType contentType, int numberOfBytes)
        {
            if (ContentType.ContentTypeInitial == contentType)
            {
                return (ushort)messageValidator.ValidateUnsignedBinaryIntegral(numberOfBytes, Endian.EndianLittle);
            }
            throw new MiddlewareException(StatusCode.StatusCodeInvalidFieldType);
        }
    }

    /// <summary>
    /// UInt32ContentTypeHelper is the built-in IContentTypeHelper
    /// implementation for UInt32 fields.
    /// </summary>
    internal class UInt32ContentTypeHelper : ContentTypeHelper<uint>
    {
        public ContentType GetContentType(uint t)
        {
            return ContentType.ContentTypeInitial;
        }

        public int GetLengthLength(uint t)
        {
            return SmallestIntegralSize.GetSmallestIntegralSize(t);
        }

        public void Serialize(MessageBuilder messageBuilder, int numberOfBytes, uint t)
        {
            messageBuilder.AppendUIntegral(t, numberOfBytes, Endian.EndianLittle);
        }

        public uint Deserialize(MessageValidator messageValidator, ContentType contentType, int numberOfBytes)
        {
            if (ContentType.ContentTypeInitial == contentType)
            {
                return (uint)messageValidator.ValidateUnsignedBinaryIntegral(numberOfBytes, Endian.EndianLittle);
            }
            throw new MiddlewareException(StatusCode.StatusCodeInvalidFieldType);
        }
    }

    /// <summary>
    /// Int32ContentTypeHelper is the built-in IContentTypeHelper
    /// implementation for Int32 fields.
    /// </summary>
    internal class Int32ContentTypeHelper : ContentTypeHelper<int>
    {
        public ContentType GetContentType(int t)
        {
            // Signed ints get their own tag so the reader can pick the signed validator instead of
            // the unsigned one used by the other integral helpers.
            return ContentType.ContentTypeInt;
        }

        public int GetLengthLength(int t)
        {
            return SmallestIntegralSize.GetSmallestIntegralSize(t);
        }

        public void Serialize(MessageBuilder messageBuilder, int numberOfBytes, int t)
        {
            messageBuilder.AppendUIntegral(t, numberOfBytes, Endian.EndianLittle);
        }

        public int Deserialize(MessageValidator messageValidator, ContentType contentType, int numberOfBytes)
        {
            if (ContentType.ContentTypeInt == contentType)
            {
                return (int)messageValidator.ValidateSignedBinaryIntegral(numberOfBytes, Endian.EndianLittle);
            }
            throw new MiddlewareException(StatusCode.StatusCodeInvalidFieldType);
        }
    }

    /// <summary>
    /// UInt64ContentTypeHelper is the built-in IContentTypeHelper
    /// implementation for UInt64 fields.
    /// </summary>
    internal class UInt64ContentTypeHelper : ContentTypeHelper<ulong>
    {
        public ContentType GetContentType(ulong t)
        {
            return ContentType.ContentTypeInitial;
        }

        public int GetLengthLength(ulong t)
        {
            return SmallestIntegralSize.GetSmallestIntegralSize(t);
        }

        public void Serialize(MessageBuilder messageBuilder, int numberOfBytes, ulong t)
        {
            // The cast to long keeps the 64-bit pattern of the ulong, so the written bytes match
            // the unsigned value.
            messageBuilder.AppendUIntegral((long) t, numberOfBytes, Endian.EndianLittle);
        }

        public ulong Deserialize(MessageValidator messageValidator, ContentType contentType, int numberOfBytes)
        {
            if (ContentType.ContentTypeInitial == contentType)
            {
                // The validator's result is returned without a cast, so the full unsigned range
                // comes back.
                return messageValidator.ValidateUnsignedBinaryIntegral(numberOfBytes, Endian.EndianLittle);
            }
            throw new MiddlewareException(StatusCode.StatusCodeInvalidFieldType);
        }
    }

    /// <summary>
    /// BooleanContentTypeHelper is the built-in IContentTypeHelper
    /// implementation for bool fields.
    /// </summary>
    internal class BooleanContentTypeHelper : ContentTypeHelper<bool>
    {
        public ContentType GetContentType(bool t)
        {
            return ContentType.ContentTypeBool;
        }

        public int GetLengthLength(bool t)
        {
            // The value is carried in the length itself: 1 means false and 2 means true, matching
            // Deserialize, so no body bytes follow.
            return (false == t) ? 1 : 2;
        }

        /// <summary>
        /// Writes nothing because GetLengthLength already carried the value.
        /// </summary>
        public void Serialize(MessageBuilder messageBuilder, int numberOfBytes, bool t)
        {
        }

        public bool Deserialize(MessageValidator messageValidator, ContentType contentType, int numberOfBytes)
        {
            if (ContentType.ContentTypeBool == contentType)
            {
                // Example: a header giving numberOfBytes 2 yields true; any width other than 1 or
                // 2 is a format error, not a type error.
                switch (numberOfBytes)
                {
                    case 1:
                        return false;

                    case 2:
                        return true;

                    default:
                        break;
                }
                throw new MiddlewareException(StatusCode.StatusCodeInvalidFormat);
            }
            throw new MiddlewareException(StatusCode.StatusCodeInvalidFieldType);
        }
    }

    /// <summary>
    /// StringContentTypeHelper is the built-in IContentTypeHelper
    /// implementation for string fields.
    /// </summary>
    internal class StringContentTypeHelper : ContentTypeHelper<string>
    {
        public ContentType GetContentType(string t)
        {
            return ContentType.ContentTypeString;
        }

        public int GetLengthLength(string value)
        {
            // A null string is treated as empty, as in Serialize, so both agree on the prefix
            // width for the same input.
            if (null == value)
            {
                value = "";
            }

            // The prefix width depends on the UTF-8 byte count, not the character count; for
            // example "é" takes two bytes.
            return SmallestIntegralSize.GetSmallestIntegralSize(global::System.Text.Encoding.UTF8.GetByteCount(value));
        }

        public void Serialize(MessageBuilder messageBuilder, int numberOfBytes, string value)
        {
            if (null == value)
            {
                value = "";
            }

            var encodedValue = global::System.Text.Encoding.UTF8.GetBytes(value);
            var numberOfEncodedBytes = encodedValue.Length;

            // The prefix is the encoded byte count written in numberOfBytes bytes, so
            // numberOfBytes should come from GetLengthLength for the same value for the count to
            // fit.
            messageBuilder.AppendUIntegral(numberOfEncodedBytes, numberOfBytes, Endian.EndianLittle);
            messageBuilder.AppendBytes(encodedValue, 0, numberOfEncodedBytes);
        }

        public string Deserialize(MessageValidator messageValidator, ContentType contentType, int numberOfBytes)
        {
            if (ContentType.ContentTypeString == contentType)
            {
                string result;
                // This holds a byte count, the UTF-8 length written by Serialize, not a number of
                // characters.
                var numberOfChars = (int)messageValidator.ValidateUnsignedBinaryIntegral(
                    numberOfBytes, Endian.EndianLittle);
                // ValidateBytes returns the offset where the bytes start, and GetString decodes
                // them straight from the message buffer.
                var offset = messageValidator.ValidateBytes(numberOfChars);
                result = global::System.Text.Encoding.UTF8.GetString(messageValidator.Message, offset, numberOfChars);
                return result;
            }
            throw new MiddlewareException(StatusCode.StatusCodeInvalidFieldType);
        }
    }

    /// <summary>
    /// UuidContentTypeHelper is the built-in IContentTypeHelper
    /// implementation for Uuid fields.
    /// </summary>
    internal class UuidContentTypeHelper : ContentTypeHelper<Uuid>
    {
        public ContentType GetContentType(Uuid t)
        {
            return ContentType.ContentTypeObject;
        }

        public int GetLengthLength(Uuid t)
        {
            // The prefix width is taken for the constant 16 and not from t, so every Uuid gets the
            // same prefix width.
            return SmallestIntegralSize.GetSmallestIntegralSize(16);
        }

        public void Serialize(MessageBuilder messageBuilder, int numberOfBytes, Uuid value)
        {
            // The length prefix comes before the body, which is the layout Deserialize checks.
            messageBuilder.AppendUIntegral(Uuid.SerializedLength, numberOfBytes, Endian.EndianLittle);
            value.Serialize(messageBuilder);
        }

        public Uuid Deserialize(MessageValidator messageValidator, ContentType contentType, int numberOfBytes)
        {
            var result = new Uuid();
            if (ContentType.ContentTypeObject == contentType)
            {
                var length = (int)messageValidator.ValidateUnsignedBinaryIntegral(numberOfBytes, Endian.EndianLittle);
                // The offset before the body is recorded so the bytes Uuid.Deserialize consumes
                // can be compared with the declared length; a prefix of 16 passes only if exactly
                // 16 bytes were read.
                var offset = messageValidator.Offset;
                result.Deserialize(messageValidator);
                if (length == messageValidator.Offset - offset)
                {
                    return result;
                }
                // A mismatch between the declared and the consumed length is a format error,
                // thrown after the validator has already advanced.
                throw new MiddlewareException(StatusCode.StatusCodeInvalidFormat);
            }
            throw new MiddlewareException(StatusCode.StatusCodeInvalidFieldType);
        }
    }

    /// <summary>
    /// AddressContentTypeHelper is the built-in IContentTypeHelper
    /// implementation for Address fields.
    /// </summary>
    internal class AddressContentTypeHelper : ContentTypeHelper<Address>
    {
        public ContentType GetContentType(Address t)
        {
            return ContentType.ContentTypeObject;
        }

        public int GetLengthLength(Address t)
        {
            // The prefix width is one byte for every Address, so the length Serialize writes is
            // always a single byte.
            return 1;
        }

        public void Serialize(MessageBuilder messageBuilder, int numberOfBytes, Address value)
        {
            messageBuilder.AppendUIntegral(value.SerializedLength, numberOfBytes, Endian.EndianLittle);
            value.Serialize(messageBuilder);
        }

        public Address Deserialize(MessageValidator messageValidator, ContentType contentType, int numberOfBytes)
        {
            var result = new Address();
            if (ContentType.ContentTypeObject == contentType)
            {
                var length = (int)messageValidator.ValidateUnsignedBinaryIntegral(numberOfBytes, Endian.EndianLittle);
                var offset = messageValidator.Offset;
                // Same declared-versus-consumed length check as the Uuid helper.
                result.Deserialize(messageValidator);
                if (length == messageValidator.Offset - offset)
                {
                    return result;
                }
                throw new MiddlewareException(StatusCode.StatusCodeInvalidFormat);
            }
            throw new MiddlewareException(StatusCode.StatusCodeInvalidFieldType);
        }
    }

    /// <summary>
    /// DateTimeContentTypeHelper is the built-in IContentTypeHelper
    /// implementation for DateTime fields.
    /// </summary>
    internal class DateTimeContentTypeHelper : ContentTypeHelper<FieldTypes.DateTime>
    {
        public ContentType GetContentType(FieldTypes.DateTime value)
        {
            // An uninitialized DateTime is sent with the undefined-field tag and no body, which
            // Deserialize turns back into a freshly constructed DateTime.
            if (value.Initialized)
            {
                return ContentType.ContentTypeDateTime;
            }
            return ContentType.ContentTypeUndefinedField;
        }

        public int GetLengthLength(FieldTypes.DateTime t)
        {
            // Serialize ignores numberOfBytes because DateTime writes its own length and body
            // through SerializeLengthAndBody.
            return 1;
        }

        public void Serialize(MessageBuilder messageBuilder, int numberOfBytes, FieldTypes.DateTime value)
        {
            if (value.Initialized)
            {
                value.SerializeLengthAndBody(messageBuilder);
            }
        }

        public FieldTypes.DateTime Deserialize(MessageValidator messageValidator, ContentType contentType,
            int numberOfBytes)
        {
            var result = new FieldTypes.DateTime();
            // Three cases: the undefined tag returns the new DateTime without reading anything,
            // the DateTime tag reads its length and body, and any other tag throws.
            if (ContentType.ContentTypeUndefinedField != contentType)
            {
                if (ContentType.ContentTypeDateTime == contentType)
                {
                    result.DeserializeLengthAndBody(messageValidator);
                    return result;
                }
                throw new MiddlewareException(StatusCode.StatusCodeInvalidField);
            }
            return result;
        }
    }
}
