namespace BriroVio.Middleware.GenericMessage
{
    /// <summary>
    /// Whether a field must be present in a generic message.
    /// </summary>
    public enum FieldTraits
    {
        MandatoryTraits, 
        OptionalTraits,
        NoTraits = MandatoryTraits
    }
}
