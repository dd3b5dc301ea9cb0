/*
 * Reads and writes one field of a record held in a byte array. Each Field keeps its own copy of a
 * FieldSpecification, which gives the body's offset and maximum length. Variable-length fields
 * also keep a little-endian length prefix at LengthOffset, 1, 2 or 4 bytes wide depending on the
 * maximum length. GetLength tells readers and Deserialize how many body bytes to use, and
 * SetLength checks and records a length before a write copies the body.
 */
using System;
using System.Text;

using BriroVio.Middleware.BrivaTec;
using BriroVio.Middleware.FieldTypes;

namespace BriroVio.Middleware.Database
{
    public class Field
    {
        private FieldSpecification specification;
        private int lengthOffset;
        private int lengthSize;
        private int order;

        public FieldSpecification Specification
        {
            get { return specification; }
        }

        public int LengthOffset
        {
            get { return lengthOffset; }
            set { lengthOffset = value; }
        }

        public int LengthSize
        {
            get { return lengthSize; }
            set { lengthSize = value; }
        }

        public Field(FieldSpecification fieldSpecification)
        {
            // Copied so that the Offset and MaxLength setters change only this field, not the
            // caller's specification.
            this.specification = new FieldSpecification(fieldSpecification);

            // 1 when the specification's properties mark the field ascending, otherwise -1.
            this.order = IndexSpecification.Field.IsAscending(this.specification.properties) ? 1 : (-1);

            // LengthSize is not recomputed when MaxLength changes later; call SetLengthSize again
            // after changing it.
            SetLengthSize();
        }

        public void SetLengthSize()
        {
            // Fixed-length fields have no prefix. Otherwise a maxLength of 254 gets 1 byte, 255 to
            // 65534 get 2, and 65535 or more get 4.
            if (!IsVariableLength)
            {
                lengthSize = 0;
            }
            else if (specification.maxLength < 255)
            {
                lengthSize = 1;
            }
            else if (specification.maxLength < 65535)
            {
                lengthSize = 2;
            }
            else
            {
                lengthSize = 4;
            }
        }

        public bool IsVariableLength
        {
            get { return FieldTypeList.IsVariableLengthField(Type); }
        }

        public DatabaseFieldType Type
        {
            get { return specification.type; }
        }

        public long Offset
        {
            get { return specification.offset; }
            set { specification.offset = value; }
        }

        public long MaxLength
        {
            get { return specification.maxLength; }
            set { specification.maxLength = value; }
        }

        public int GetLength(byte[] sourceData)
        {
            if (IsVariableLength)
            {
                // Variable fields read the stored prefix. A LengthSize other than 1, 2 or 4 falls
                // through to maxLength.
                switch (lengthSize)
                {
                    case 1:
                        return MessageHandler.ReadLittleEndianToUByte(sourceData, lengthOffset);
                    case 2:
                        return MessageHandler.ReadLittleEndianToUShort(sourceData, lengthOffset);
                    case 4:
                        return (int)(MessageHandler.ReadLittleEndianToUInt(sourceData, lengthOffset));
                }
            }
            else
            {
                // Fixed DateTime and Time fields store no prefix, so their length is worked out
                // from the serialized body at Offset.
                if (DatabaseFieldType.TypeDateTime == Type)
                {
                    return FieldTypes.DateTime.GetSerializedBodyLength(sourceData, (int)(Offset));
                }
                else if (DatabaseFieldType.TypeTime == Type)
                {
                    return Time.GetSerializedBodyLength(sourceData, (int)(Offset));
                }
            }
            return (int)(specification.maxLength);
        }

        public void Deserialize(MessageValidator messageValidator, byte[] targetData)
        {
            // Copy each variable length field.
            if (IsVariableLength)
            {
                // The prefix is copied before the body because GetLength reads it back from
                // targetData to learn how many body bytes follow.
                messageValidator.ValidateBytesCopy(LengthSize, targetData, LengthOffset);
                messageValidator.ValidateBytesCopy(GetLength(targetData), targetData, (int)(Offset));
            }
            else
            {
                messageValidator.ValidateBytesCopy((int)(MaxLength), targetData, (int)(Offset));
            }
        }

        [CLSCompliant(false)]
        public ushort GetFieldUShort(byte[] sourceData)
        {
            if (DatabaseFieldType.TypeUnsignedIntegral != Type)
            {
                throw new MiddlewareException(StatusCode.StatusCodeInvalidFieldType);
            }
            // Only 1- or 2-byte unsigned fields fit, and a length of 0 returns 0.
            int length = (int)(this.MaxLength);
            if (length > 2)
            {
                throw new MiddlewareException(StatusCode.StatusCodeInvalidLength);
            }
            ushort result = 0;
            switch (length)
            {
                case 1:
                    result = MessageHandler.ReadLittleEndianToUByte(sourceData, (int)(this.Offset));
                    break;
                case 2:
                    result = MessageHandler.ReadLittleEndianToUShort(sourceData, (int)(this.Offset));
                    break;
            }
            return result;
        }

        /// <summary>
        /// Blob and Date reads pass Offset and the GetLength size to the value type's own body
        /// deserializer.
        /// </summary>
        public Blob GetFieldBlob(byte[] sourceData)
        {
            if (Type != DatabaseFieldType.TypeBlob)
            {
                throw new MiddlewareException(StatusCode.StatusCodeInvalidFieldType);
            }

            Blob result = new Blob();
            result.DeserializeBody(sourceData, (int)(this.Offset), this.GetLength(sourceData));
            return result;
        }

        public Date GetFieldDate(byte[] sourceData)
        {
            if (Type != DatabaseFieldType.TypeDate)
            {
                throw new MiddlewareException(StatusCode.StatusCodeInvalidFieldType);
            }

            Date result = new Date();
            result.DeserializeBody(sourceData, (int)(this.Offset), this.GetLength(sourceData));
            return result;
        }

        public string GetFieldString(byte[] sourceData)
        {
            if (!FieldTypeList.IsStringField(Type))
            {
                throw new MiddlewareException(StatusCode.StatusCodeInvalidFieldType);
            }
            return Encoding.UTF8.GetString(sourceData, (int)(this.Offset), this.GetLength(sourceData));
        }

        public void SetField(byte[] targetData, string value)
        {
            if (!FieldTypeList.IsStringField(Type))
            {
                throw new MiddlewareException(StatusCode.StatusCodeInvalidFieldType);
            }
            // The stored length is the UTF-8 byte count, which matches the bytes that get copied.
            SetField(targetData, value, Encoding.UTF8.GetByteCount(value));
        }

        private void SetField(byte[] targetData, string field, int fieldLength)
        {
            // The length is checked and written first. If SetLength refuses it, the exception is
            // thrown before any body byte is copied.
            if (!SetLength(targetData, fieldLength))
            {
                throw new MiddlewareException(StatusCode.StatusCodeInvalidLength);
            }

            // targetData must hold Offset plus the encoded byte count.
            Array.Copy(Encoding.UTF8.GetBytes(field), 0, targetData, (int)Offset, fieldLength);
        }

        public bool SetLength(byte[] targetData, int fieldLength)
        {
            if (IsVariableLength)
            {
                // A variable field accepts 1 to maxLength bytes, so an empty value is refused. A
                // prefix width other than 1, 2 or 4 is refused too.
                if (fieldLength == 0 || fieldLength > specification.maxLength)
                {
                    return false;
                }
                switch (lengthSize)
                {
                    case 1:
                        targetData[lengthOffset] = (byte)(fieldLength);
                        break;
                    case 2:
                        MessageHandler.WriteLittleEndianFromUShort((ushort)fieldLength, targetData, lengthOffset);
                        break;
                    case 4:
                        MessageHandler.WriteLittleEndianFromUInt((uint)fieldLength, targetData, lengthOffset);
                        break;
                    default:
                        return false;
                }
            }
            else
            {
                // Fixed DateTime and Time values may be shorter than maxLength and write no
                // prefix. Every other fixed field must match maxLength exactly, so a fixed 8-byte
                // string accepts only an 8-byte UTF-8 value.
                if (DatabaseFieldType.TypeDateTime == Type)
                {
                    if (fieldLength > specification.maxLength)
                    {
                        return false;
                    }
                }
                else if (DatabaseFieldType.TypeTime == Type)
                {
                    if (fieldLength > specification.maxLength)
                    {
                        return false;
                    }
                }
                else if (fieldLength != specification.maxLength)
                {
                    return false;
                }
            }
            return true;
        }
    }
}
