namespace BriroVio.Middleware.GenericMessage
{
    /// <summary>
    /// Value types a generic message field can carry.
    /// </summary>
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
        DateTime
    }
}
