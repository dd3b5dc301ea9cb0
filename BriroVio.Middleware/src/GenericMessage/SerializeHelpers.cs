using BriroVio.Middleware.BrivaTec;

namespace BriroVio.Middleware.GenericMessage
{
    /// <summary>
    /// UnsignedIntegralSerializeHelper static class that provides
    /// static methods for the serializer to call when serializing
    /// unsigned integral fields.
    /// </summary>
    internal class UnsignedIntegralSerializeHelper
    {
        public static void ValidateUnknown(MessageValidator messageValidator, byte fieldHeader)
        {
            messageValidator.ValidateBytes(
                FieldHeader.LengthBitsToIntegralLength(FieldHeader.length.GetShifted(fieldHeader)));
        }
    }

    /// <summary>
    /// SignedIntegralSerializeHelper static class that provides
    /// static methods for the serializer to call when serializing
    /// signed integral fields.
    /// </summary>
    internal class SignedIntegralSerializeHelper
    {
        public static void ValidateUnknown(MessageValidator messageValidator, byte fieldHeader)
        {
            messageValidator.ValidateBytes(
                FieldHeader.LengthBitsToIntegralLength(FieldHeader.length.GetShifted(fieldHeader)));
        }
    }

    /// <summary>
    /// BoolSerializeHelper static class that provides
    /// static methods for the serializer to call when serializing
    /// bool fields.
    /// </summary>
    internal class BoolSerializeHelper
    {
        public static void ValidateUnknown(MessageValidator messageValidator, byte fieldHeader)
        {
            messageValidator.ValidateBoolean();
        }
    }

    /// <summary>
    /// StringSerializeHelper static class that provides
    /// static methods for the serializer to call when serializing
    /// string fields.
    /// </summary>
    internal class StringSerializeHelper
    {
        public static void ValidateUnknown(MessageValidator messageValidator, byte fieldHeader)
        {
            var lengthLength = FieldHeader.LengthBitsToIntegralLength(FieldHeader.length.GetShifted(fieldHeader));
            var length = (int) messageValidator.ValidateUnsignedBinaryIntegral(lengthLength, Endian.EndianLittle);
            messageValidator.ValidateBytes(length);
        }
    }

    /// <summary>
    /// FieldTypeSerializeHelper static class that provides
    /// static methods for the serializer to call when serializing
    /// FieldType fields.
    /// </summary>
    internal class FieldTypeSerializeHelper
    {
        public static void ValidateUnknownUndefined(MessageValidator messageValidator, byte fieldHeader)
        {
        }

        public static void ValidateUnknownDefined(MessageValidator messageValidator, byte fieldType, byte fieldHeader)
        {
            var bodyOffset = 0;
            var bodyLength = 0;
            FieldTypes.BaseFieldType.ValidateSerializedLengthAndBody(
                (FieldTypes.FieldTypeEnum) fieldType, 
                messageValidator, 
                out bodyOffset,
                out bodyLength);
        }
    }

    /// <summary>
    /// PairSerializeHelper static class that provides
    /// static methods for the serializer to call when serializing
    /// Pair fields.
    /// </summary>
    internal class PairSerializeHelper
    {
        public static void ValidateUnknown(MessageValidator messageValidator, byte fieldHeader)
        {
            var firstFieldType = messageValidator.ValidateByteCopy();
            MessageBase.ValidateUnknownField(messageValidator, firstFieldType);

            var secondFieldType = messageValidator.ValidateByteCopy();
            MessageBase.ValidateUnknownField(messageValidator, secondFieldType);
        }
    }

    /// <summary>
    /// SequenceSerializeHelper static class that provides
    /// static methods for the serializer to call when serializing
    /// Sequence fields.
    /// </summary>
    internal class SequenceSerializeHelper
    {
        public static void ValidateUnknown(MessageValidator messageValidator, byte fieldHeader)
        {
            for (var numberOfSubFields = (int) messageValidator.ValidateUnsignedBinaryIntegral(
                FieldHeader.LengthBitsToIntegralLength(FieldHeader.length.GetShifted(fieldHeader)),
                Endian.EndianLittle);
                0 < numberOfSubFields;
                --numberOfSubFields)
            {
                var fieldType = messageValidator.ValidateByteCopy();
                MessageBase.ValidateUnknownField(messageValidator, fieldType);
            }
        }
    }

    /// <summary>
    /// AssociativeSequenceSerializeHelper static class that provides
    /// static methods for the serializer to call when serializing
    /// AssociativeSequence fields.
    /// </summary>
    internal class AssociativeSequenceSerializeHelper
    {
        public static void ValidateUnknown(MessageValidator messageValidator, byte fieldHeader)
        {
            for (var numberOfPairs = (int) messageValidator.ValidateUnsignedBinaryIntegral(
                FieldHeader.LengthBitsToIntegralLength(FieldHeader.length.GetShifted(fieldHeader)),
                Endian.EndianLittle);
                0 < numberOfPairs; --numberOfPairs)
            {
                var keyFieldType = messageValidator.ValidateByteCopy();
                MessageBase.ValidateUnknownField(messageValidator, keyFieldType);

                var valueFieldType = messageValidator.ValidateByteCopy();
                MessageBase.ValidateUnknownField(messageValidator, valueFieldType);
            }
        }
    }

    /// <summary>
    /// ObjectSerializeHelper static class that provides
    /// static methods for the serializer to call when serializing
    /// Object fields.
    /// </summary>
    internal class ObjectSerializeHelper
    {
        public static void ValidateUnknown(MessageValidator messageValidator, byte fieldHeader)
        {
            var lengthLength = FieldHeader.LengthBitsToIntegralLength(FieldHeader.length.GetShifted(fieldHeader));
            var length = (int) messageValidator.ValidateUnsignedBinaryIntegral(lengthLength, Endian.EndianLittle);
            messageValidator.ValidateBytes(length);
        }
    }

    /// <summary>
    /// MessageSerializeHelper static class that provides
    /// static methods for the serializer to call when serializing
    /// Message fields.
    /// </summary>
    internal class MessageSerializeHelper
    {
        public static void ValidateUnknown(MessageValidator messageValidator, byte fieldHeader)
        {
            messageValidator.ValidateByteCopy(); // skip the id
            var numberOfPair = messageValidator.ValidateUnsignedBinaryIntegralByte(Endian.EndianLittle);

            for (var i = 0; i < numberOfPair; i++)
            {
                messageValidator.ValidateUnsignedBinaryIntegralByte(Endian.EndianLittle); // key
                var valueFieldType = messageValidator.ValidateByteCopy(); // value
                MessageBase.ValidateUnknownField(messageValidator, valueFieldType);
            }
        }
    }
}
