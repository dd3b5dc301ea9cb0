/*
 * Declares the byte-order and content-type tags used by the serialization code, and the contract
 * for a type that writes itself into a MessageBuilder and reads itself back from a
 * MessageValidator.
 */
namespace BriroVio.Middleware.BrivaTec
{
    public enum Endian
    {
        EndianLittle = 0,
        EndianBig = 1,
        /// <summary>
        /// LittleEndian and Big are aliases with the same numbers as EndianLittle and EndianBig, so
        /// the names can be mixed freely in comparisons.
        /// </summary>
        LittleEndian = EndianLittle,
        Big = EndianBig,
        /// <summary>
        /// Network order, used by the overloads that take no endian argument.
        /// </summary>
        Default = EndianBig
    }

    /// <summary>
    /// Backed by a byte, so each tag fits in one byte. The two groups use separate ranges, 20 to 30
    /// and 0 to 12, and ContentTypeUInt shares 20 with ContentTypeInitial.
    /// </summary>
    public enum ContentType : byte
    {
        ContentTypeInitial = 20,
        ContentTypeUInt = ContentTypeInitial,
        ContentTypeInt = 21,
        ContentTypeBool = 22,
        ContentTypeString = 23,
        ContentTypeUndefinedField = 24,
        ContentTypePair = 25,
        ContentTypeSequence = 26,
        ContentTypeAssociativeSequence = 27,
        ContentTypeObject = 28,
        ContentTypeMessage = 29,
        ContentTypeTerminal = 30,

        ContentTypeDate = 0,
        ContentTypeTime = 1,
        ContentTypeDateTime = 2,
        ContentTypeSInt = 3,
        ContentTypeUnsignedInt = 4,
        ContentTypeRational = 5,
        ContentTypeTRational = 6,
        ContentTypeTextString = 7,
        ContentTypeTextArray = 8,
        ContentTypeBinaryString = 9,
        ContentTypeBinaryArray = 10,
        ContentTypeBlob = 11,
        ContentTypeCrcBlob = 12
    }

    public interface ISerializable
    {
        void Serialize(MessageBuilder messageBuilder);

        void Deserialize(MessageValidator messageValidator);
    }
}
