/*
 * Value types of generic message fields. Each alias below shares its target's number, so Byte and
 * Integer are both 0, and a switch cannot use two names for one value as separate cases.
 */
namespace BriroVio.Middleware.GenericMessage
{
    public enum FieldType
    {
        UInt8,
        UInt16,
        UInt32,
        UInt64,
        Int32,
        Boolean,
        String,
        Uuid,
        Address,
        DateTime,

        // Names used by the content gateway client.
        Byte = UInt8,
        Integer = UInt8,
        UnsignedInteger1 = UInt8,
        UnsignedShort = UInt16,
        UnsignedInteger2 = UInt16,
        UInt = UInt32,
        UnsignedInt = UInt32,
        UnsignedInteger = UInt32,
        UnsignedInteger4 = UInt32,
        Binary = Uuid,
        Message = Address
    }
}
