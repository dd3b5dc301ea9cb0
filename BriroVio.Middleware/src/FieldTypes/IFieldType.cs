/*
 * A typed field value that reports its FieldTypeEnum and whether it is initialized, and can be
 * reset, cleared, copied or parsed from text. It is written to a MessageBuilder and read from a
 * MessageValidator either as length and body or as body alone with a maximum length.
 */
using BriroVio.Middleware.BrivaTec;

namespace BriroVio.Middleware.FieldTypes
{
    public interface IFieldType
    {
        bool Initialized { get; }
        void Reset();
        void Clear();
        void FromString(MessageValidator messageValidator);
        void FromString(string s);
        string GetFromStringFormat();
        FieldTypeEnum Type { get; }
        void DeserializeLengthAndBody(MessageValidator messageValidator, long maxSerializedBodyLength);
        void DeserializeLengthAndBody(MessageValidator messageValidator);
        void Deserialize(MessageValidator messageValidator, long maxSerializedBodyLength);
        void SerializeLengthAndBody(MessageBuilder messageBuilder);
        void Serialize(MessageBuilder messageBuilder, long maxSerializedBodyLength);
        void Assign(IFieldType fieldType);
        long GetSerializedLength();
    }
}
